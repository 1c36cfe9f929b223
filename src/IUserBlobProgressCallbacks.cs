/*
 * Supplies progress and sub-progress integers plus a details dictionary to save.
 */
using System.Collections.Generic;

public interface IUserBlobProgressCallbacks {
	Dictionary<string, object> GetBlobProgressDetailsToSave();
	int GetBlobProgressToSave();
	int GetBlobSubProgressToSave();
}
