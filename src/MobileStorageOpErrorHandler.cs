/// <summary>
/// Handler for a failed storage operation, given an error code and description.
/// </summary>
public delegate void MobileStorageOpErrorHandler(string errorCode, string errorDescription);
