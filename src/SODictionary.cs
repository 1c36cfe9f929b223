using System.Collections.Generic;

/// <summary>
/// A string-keyed dictionary of values of one type.
/// </summary>
public class SODictionary<T> : Dictionary<string, T>
{
}
