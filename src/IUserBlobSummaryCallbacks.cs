/*
 * Supplies a summary dictionary, keyed by string, to save in a blob.
 */
using System.Collections.Generic;

public interface IUserBlobSummaryCallbacks
{
    Dictionary<string, object> GetBlobSummaryDataToSave();
}
