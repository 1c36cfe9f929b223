/// <summary>
/// Local blob storage: text and compressed contents, validity checks, restore, delete.
/// </summary>
public interface ISVLocalBlobStorage
{
	byte[] CompressedContents { get; set; }
	string Contents { get; set; }

	void DeleteBlobFromLocalStorage();
	bool IsNew();
	bool IsValid();
	bool Restore();
}
