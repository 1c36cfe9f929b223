/*
 * Handler for a successful storage operation, given id strings and response data.
 */
using System.Collections.Generic;

public delegate void MobileStorageOpSuccessHandler(
	List<string> zids,
	Dictionary<string, object> responseData
);
