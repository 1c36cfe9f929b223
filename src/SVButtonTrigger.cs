/// <summary>
/// Button triggers numbered 0 to 5 in order, OnClick through OnDrag.
/// </summary>
public enum SVButtonTrigger
{
	OnClick,
	OnMouseOver,
	OnMouseOut,
	OnPress,
	OnRelease,
	OnDrag
}
