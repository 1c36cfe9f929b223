/// <summary>
/// Base for the blob callback interfaces; implementers provide an Awake method.
/// </summary>
public interface IUserBlobCallbacksBase {
	void Awake();
}
