/*
 * Adds reads and writes to local storage as iterators that yield objects step by step.
 */
using System.Collections.Generic;

public interface ISVLocalBlobStorageCoroutine : ISVLocalBlobStorage {
	IEnumerable<object> ReadContentsFromLocalStorageCoroutine(bool decompress);
	IEnumerable<object> WriteContentsToLocalStorageCoroutine(bool doCopy);
}
