/// <summary>
/// Reports whether a value may be stored: null, a string, either blob collection, or any primitive
/// except char.
/// </summary>
public static class BlobSaveCollectionsUtil {
	public static bool IsSupportedType(object value) {
		return value == null || !(value is char) &&
			(value is BlobSaveDictionary || value is BlobSaveList ||
			value is string || value.GetType().IsPrimitive);
	}
}
