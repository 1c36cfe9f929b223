using UnityEngine;

/// <summary>
/// Sliced sprite example -- a sprite that can have its borders preserved while being stretched.
/// Sliced sprite should not be rotated and should be used only for walls or rectangular objects.
/// </summary>

[ExecuteInEditMode]
public class UISlicedSprite : UISprite
{
    /// <summary>
    /// Always reports Sliced, so the type cannot be changed on this sprite.
    /// </summary>
    override public Type type { get { return Type.Sliced; } }
}
