/*
 * One row of a context menu. SetInfo fills in its icon and label, and a click on its button closes
 * the owning menu before raising Clicked.
 */
using UnityEngine;
using System;

public class SVContextMenuItem : MonoBehaviour
{
    public UISprite Sprite;
    public SVLocLabel Label;
    public SVButtonCallDelegate Button;

    public SVContextMenu ContextMenu { get; set; }

    public event Action<SVContextMenuItem> Clicked;

    private void Button_Clicked(SVButtonCallDelegate dispatchingComponent)
    {
        this.ContextMenu.Close();

        if (Clicked != null)
        {
            Clicked(this);
        }
    }

    public void SetInfo(string icon, string locKey, float iconScale = 1)
    {
        this.Sprite.SetSprite(icon);
        // Multiplies the current scale, so calling SetInfo again compounds the icon scale.
        this.Sprite.transform.localScale = this.Sprite.transform.localScale * (iconScale);
        this.Label.LocKey = locKey;
        this.Label.Localize();
    }

    // Use this for initialization
    void Start()
    {
        // The button is hooked up in Start, which runs after AddItem has already called SetInfo.
        Button.Clicked += Button_Clicked;
    }
}
