/// <summary>
/// Predefined transitions for showing and hiding a UI Screen
/// </summary>
public enum UITransitionStyle
{
    /// <summary>
    /// Default transition style (currently zoom in and out)
    /// </summary>
    Default,

    /// <summary>
    /// Scale in and out from the clicked position to the center of the screen
    /// </summary>
    Zoom,

    /// <summary>
    /// Slide in and out from the clicked position to the center of the screen
    /// </summary>
    Slide
}
