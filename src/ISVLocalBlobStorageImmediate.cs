/// <summary>
/// Adds reads and writes of contents to local storage that run synchronously.
/// </summary>
public interface ISVLocalBlobStorageImmediate : ISVLocalBlobStorage
{
	void ReadContentsFromLocalStorageImmediate(bool decompress);
	void WriteContentsToLocalStorageImmediate();
}
