/// <summary>
/// Sound groups music and fx, valued 0 and 1 by declaration order.
/// </summary>
public enum ProtoSoundGroup {
	music,
	fx
};
