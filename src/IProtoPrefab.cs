/// <summary>
/// Gives a proto object a settable prefab string.
/// </summary>
public interface IProtoPrefab {
	string prefab { get; set; }
}
