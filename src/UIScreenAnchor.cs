using UnityEngine;

/// <summary>
/// Predefined anchor cardinalities for window anchoring
/// </summary>
public enum UIScreenAnchor
{
    /// <summary>
    /// Window will be placed at its default position as defined in the original UIScreen prefab
    /// </summary>
    Default,

    /// <summary>
    /// No anchoring will be applied
    /// </summary>
    None,

    /// <summary>
    /// Window will be centered on the screen horizontally and vertically.
    /// </summary>
    Center,

    /// <summary>
    /// Window will centered horizontally on the screen and the top edge will be lined up with a screen edge.
    /// </summary>
    Top,

    /// <summary>
    /// Window will centered vertically on the screen and the right edge will be lined up with a screen edge.
    /// </summary>
    Right,

    /// <summary>
    /// Window will centered horizontally on the screen and the bottom edge will be lined up with a screen edge.
    /// </summary>
    Bottom,

    /// <summary>
    /// Window will centered vertically on the screen and the left edge will be lined up with a screen edge.
    /// </summary>
    Left
}
