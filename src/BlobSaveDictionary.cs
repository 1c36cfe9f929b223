/*
 * A string-keyed store that accepts only null, strings, non-char primitives and nested blob
 * collections. Values are written through the typed Add overloads, or built from a non-generic
 * enumerator that can turn nested Dictionary<string, object> and List<object> trees into blob
 * collections. Seen through IDictionary, the store is read-only: each mutating member throws
 * InvalidOperationException, while lookups, keys, values and enumeration pass through to the inner
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BlobSaveDictionary : ICollection, IDictionary {
	/// <summary>
	/// Every value here has passed IsSupportedType or was converted from a nested dictionary or
	/// list by AddObject.
	/// </summary>
	private Dictionary<string, object> internalDictionary;

	public BlobSaveDictionary() {
		internalDictionary = new Dictionary<string, object>();
	}
	
	/// <summary>
	/// Each entry key is cast to string, so a non-string key throws InvalidCastException. A
	/// duplicate key throws from Dictionary.Add.
	/// </summary>
	public BlobSaveDictionary(IDictionaryEnumerator collection, bool deepCopy = true) {
		internalDictionary = new Dictionary<string, object>();
		while (collection.MoveNext()) {
			AddObject((string) collection.Key, collection.Value, deepCopy);
		}
	}

	/// <summary>
	/// Unlike the other overloads, this one replaces an existing key instead of throwing
	/// ArgumentException on a duplicate.
	/// </summary>
	public void Add(string key, BlobSaveDictionary value) {
		if (internalDictionary.ContainsKey(key)) {
			internalDictionary.Remove(key);
		}

		internalDictionary.Add(key, value);
	}

	public void Add(string key, BlobSaveList value) {
		internalDictionary.Add(key, value);
	}

	public void Add(string key, bool value) {
		internalDictionary.Add(key, value);
	}

	public void Add(string key, byte value) {
		internalDictionary.Add(key, value);
	}

	public void Add(string key, double value) {
		internalDictionary.Add(key, value);
	}

	public void Add(string key, short value) {
		internalDictionary.Add(key, value);
	}

	public void Add(string key, int value) {
		internalDictionary.Add(key, value);
	}

	public void Add(string key, long value) {
		internalDictionary.Add(key, value);
	}

	public void Add(string key, sbyte value) {
		internalDictionary.Add(key, value);
	}

	public void Add(string key, float value) {
		internalDictionary.Add(key, value);
	}

	public void Add(string key, string value) {
		internalDictionary.Add(key, value);
	}

	public void Add(string key, ushort value) {
		internalDictionary.Add(key, value);
	}

	public void Add(string key, uint value) {
		internalDictionary.Add(key, value);
	}
	
	public void Add(string key, ulong value) {
		internalDictionary.Add(key, value);
	}
	
	/// <summary>
	/// Example: a List&lt;object&gt; holding 1 and "a", with deepCopy true, fails IsSupportedType
	/// and becomes a new BlobSaveList that runs its own AddObject on both items. A
	/// Dictionary&lt;string, int&gt; or an int[] matches neither cast and throws
	/// NotSupportedException, as does any nested collection when deepCopy is false.
	/// </summary>
	private void AddObject(string key, object value, bool deepCopy) {
		if (!BlobSaveCollectionsUtil.IsSupportedType(value)) {
			if (deepCopy) {
				Dictionary<string, object> dictionary = value as Dictionary<string, object>;
				List<object> list = value as List<object>;

				if (dictionary != null) {
					internalDictionary.Add(key, new BlobSaveDictionary(dictionary.GetEnumerator(), deepCopy));
					return;
				} else if (list != null) {
					internalDictionary.Add(key, new BlobSaveList(list.GetEnumerator(), deepCopy));
					return;
				}
			}

			throw new NotSupportedException("You may only use BlobSaveDictionary, BlobSaveList, string, bool, null, or a numeric primitive type.");
		}
		internalDictionary.Add(key, value);
	}

	#region ICollection members
	
	/// <summary>
	/// Copying entries out through ICollection is refused outright.
	/// </summary>
	void ICollection.CopyTo(Array array, int index) {
		throw new InvalidOperationException();
	}

	int ICollection.Count {
		get { return internalDictionary.Count; }
	}

	bool ICollection.IsSynchronized {
		get { return ((ICollection)internalDictionary).IsSynchronized; }
	}

	object ICollection.SyncRoot {
		get { return ((ICollection)internalDictionary).SyncRoot; }
	}

	#endregion

	#region IDictionary members

	void IDictionary.Add(object key, object value) {
		throw new InvalidOperationException();
	}

	void IDictionary.Clear() {
		throw new InvalidOperationException();
	}

	bool IDictionary.Contains(object key) {
		// A non-string key becomes null through the as-cast, and ContainsKey(null) throws
		// ArgumentNullException rather than returning false.
		return internalDictionary.ContainsKey(key as string);
	}

	IDictionaryEnumerator IDictionary.GetEnumerator() {
		return internalDictionary.GetEnumerator();
	}

	/// <summary>
	/// Reported as fixed-size and read-only to match the throwing IDictionary mutators; the typed
	/// Add overloads still change the store.
	/// </summary>
	bool IDictionary.IsFixedSize {
		get { return true; }
	}

	bool IDictionary.IsReadOnly {
		get { return true; }
	}

	object IDictionary.this[object key] {
		// A missing key throws KeyNotFoundException, and a non-string key throws
		// ArgumentNullException.
		get { return internalDictionary[key as string]; }
		set { throw new InvalidOperationException(); }
	}

	ICollection IDictionary.Keys {
		get { return internalDictionary.Keys; }
	}

	void IDictionary.Remove(object key) {
		throw new InvalidOperationException();
	}

	ICollection IDictionary.Values {
		get { return internalDictionary.Values; }
	}
	
	#endregion

	#region IEnumerable members

	IEnumerator IEnumerable.GetEnumerator() {
		return internalDictionary.GetEnumerator();
	}

	#endregion

}
