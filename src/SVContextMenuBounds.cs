/*
 * Two corner markers that SVContextMenu finds by searching up its parents, then uses to choose an
 * anchor.
 */
using UnityEngine;

public class SVContextMenuBounds : MonoBehaviour
{
    public Transform UpperLeftLimit;
    public Transform LowerRightLimit;
}
