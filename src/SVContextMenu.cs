/*
 * A popup menu used in three steps. AddItem is called for each entry and resizes the background to
 * fit. Show then places the menu beside a button and activates it, using the extent markers that
 * AddItem moved to measure the menu. Close destroys the menu; it runs from the close button, from
 * an item click, or from Show when there are no items.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class SVContextMenu : MonoBehaviour
{
    public SVButtonCallDelegate CloseButton;
    public Transform LeftExtent;
    public Transform LowerExtent;

    public GameObject Background;
    public UIGrid Grid;
    public GameObject ContextMenuItemPrefab;
    public float BorderSize;

    /// <summary>
    /// Vertical flags use the low two bits and horizontal flags the next two. Middle sets both Top
    /// and Bottom, and Center sets both Left and Right, so each mask picks out one axis.
    /// </summary>
    [Flags]
    public enum AnchorPosition
    {
        Invalid = 0x0,
        Middle = 0x03,
        Top = 0x01,
        Bottom = 0x02,

        Left = 0x04,
        Right = 0x08,

        TopLeft = 0x05,
        TopRight = 0x09,
        MiddleLeft = 0x07,
        MiddleRight = 0x0B,
        BottomLeft = 0x06,
        BottomRight = 0x0A,

        Center = 0xC,
        TopCenter = 0xD,
        MiddleCenter = 0xF,
        BottomCenter = 0xE,

        HorizontalMask = 0xC,
        VerticalMask = 0x3,
        /// <summary>
        /// Default has the same value as TopLeft.
        /// </summary>
        Default = 0x5
    }

    protected List<SVContextMenuItem> Items = new List<SVContextMenuItem>();

    public SVContextMenuItem AddItem(string icon, string locKey, float iconScale = 1)
    {
        SVContextMenuItem item = NGUITools.AddChild(this.Grid.gameObject, ContextMenuItemPrefab).GetComponent<SVContextMenuItem>();
        item.ContextMenu = this;
        this.Items.Add(item);
        item.SetInfo(icon, locKey, iconScale);
        // Example: BorderSize 10, cellHeight 40 and three items give a height of 20 + 120 = 140.
        // With maxPerLine 2 the height is capped at 100 and columns = ceil(3/2) = 2.
        float height = BorderSize * 2 + (Items.Count * this.Grid.cellHeight);
        float width = BorderSize * 2 + this.Grid.cellWidth;
        if (Grid.maxPerLine > 0)
        {
            float maxHeight = BorderSize * 2 + (Grid.maxPerLine * this.Grid.cellHeight);
            if (height > maxHeight)
                height = maxHeight;
            int columns = Mathf.CeilToInt((float)Items.Count / Grid.maxPerLine);
            width = BorderSize * 2 + (this.Grid.cellWidth * columns);
        }
        var scale = this.Background.transform.localScale;
        scale.x = width;
        scale.y = height;
        this.Background.transform.localScale = scale;

        Vector3 localPos = this.transform.localPosition;
        Vector3 extentPos = this.LowerExtent.localPosition;
        // Puts LowerExtent one background height below the menu so that Show can read the menu's
        // height from it.
        extentPos.y = localPos.y - scale.y;
        this.LowerExtent.localPosition = extentPos;

        return item;
    }
	
	protected virtual void Awake()
    {
        // The menu stays hidden until Show has positioned it.
        this.gameObject.SetActive(false);
        this.CloseButton.Clicked += CloseButton_Clicked;
    }

    public void Close() {
        // Destroy takes effect later in the frame, so OnClosed still runs on a live object.
        UnityEngine.Object.Destroy(this.gameObject);
        OnClosed();
    }

    private void CloseButton_Clicked(SVButtonCallDelegate dispatchingComponent)
    {
        this.Close();
    }

    protected virtual void OnClosed() { }

    public void Show(Transform buttonTransform, AnchorPosition? anchorPosition)
    {
        if (this.Items.Count == 0)
        {
            this.Close();
            return;
        }

        Vector3 pos = this.transform.position;
        pos.x = buttonTransform.position.x;
        pos.y = buttonTransform.position.y;

        if (!anchorPosition.HasValue)
        {
            SVContextMenuBounds bounds = null;
            // Looks for the nearest SVContextMenuBounds, starting with the menu itself and moving
            // up through its parents.
            for (Transform parent = this.transform; parent != null; parent = parent.parent)
            {
                if (null != (bounds = parent.GetComponent<SVContextMenuBounds>()))
                {
                    break;
                }
            }

            if (bounds != null)
            {
                Vector3 buttonPos = buttonTransform.position;

                float distLeft = Mathf.Abs(bounds.UpperLeftLimit.position.x - buttonPos.x);
                float distRight = Mathf.Abs(bounds.LowerRightLimit.position.x - buttonPos.x);

                float distTop = Mathf.Abs(bounds.UpperLeftLimit.position.y - buttonPos.y);
                float distBot = Mathf.Abs(bounds.LowerRightLimit.position.y - buttonPos.y);

                // Chooses the nearer bound on each axis. For example, a button nearer the
                // upper-left limit on both axes gives TopLeft. Middle and Center are never chosen
                // here.
                anchorPosition = (distLeft < distRight ? AnchorPosition.Left : AnchorPosition.Right) |
                    (distTop < distBot ? AnchorPosition.Top : AnchorPosition.Bottom);
            } else
            {
                anchorPosition = AnchorPosition.Default;
            }
        }

        // Width and height are the offsets from the menu's own position to the extent markers.
        float width = this.transform.position.x - this.LeftExtent.position.x;
        float height = this.transform.position.y - this.LowerExtent.position.y;

        // Bottom lifts the menu by its full height and Middle by half; Top leaves the menu's
        // origin at the button.
        switch (anchorPosition.Value & AnchorPosition.VerticalMask)
        {
            case AnchorPosition.Bottom:
                pos.y += height;
                break;
            case AnchorPosition.Middle:
                pos.y += height / 2;
                break;
        }

        // Likewise, Left shifts the menu by its full width, Center by half, and Right not at all.
        switch (anchorPosition.Value & AnchorPosition.HorizontalMask)
        {
            case AnchorPosition.Left:
                pos.x += width;
                break;
            case AnchorPosition.Center:
                pos.x += width / 2;
                break;
        }

        this.transform.position = pos;

        this.gameObject.SetActive(true);
    }
}
