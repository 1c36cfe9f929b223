/// <summary>
/// Gives a proto item a settable icon string.
/// </summary>
public interface IProtoItem
{
	string icon {get;set; }
}
