/// <summary>
/// Gives a proto object a settable spawn name string.
/// </summary>
public interface IProtoSpawner {
	string spawnName { get; set; }
}
