/// <summary>
/// Exposes a read-only UniqueIdentifier string for blob callback implementers.
/// </summary>
public interface IUserBlobCallbacksUniqueIdentifier {
	string UniqueIdentifier { get; }
}
