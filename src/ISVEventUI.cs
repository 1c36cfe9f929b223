/// <summary>
/// Lets an event UI set itself up from a given SVEvent.
/// </summary>
public interface ISVEventUI {
	void Setup(SVEvent currentEvent);
}
