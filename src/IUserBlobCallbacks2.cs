/*
 * Blob callbacks that supply data to save and restore it from a dictionary.
 */
using System.Collections.Generic;

public interface IUserBlobCallbacks2 : IUserBlobCallbacksBase {
	BlobSaveDictionary GetBlobDataToSave();
	void RestoreFromBlobData(Dictionary<string, object> membersAndValues);
}
