/*
 * An ordered list that accepts only null, strings, non-char primitives and nested blob
 * collections. Items come in through the typed Add overloads or through a constructor that can
 * deep-copy nested Dictionary<string, object> and List<object> values into blob collections.
 * Through IList, the list can be read, searched and copied, but every mutating member throws
 * InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BlobSaveList : ICollection, IEnumerable, IList {
	private List<object> internalList;

	public BlobSaveList() {
		internalList = new List<object>();
	}

	/// <summary>
	/// Items keep the enumerator's order. An unsupported item throws partway through, and the list
	/// under construction is discarded.
	/// </summary>
	public BlobSaveList(IEnumerator collection, bool deepCopy = true) {
		internalList = new List<object>();
		while (collection.MoveNext()) {
			AddObject(collection.Current, deepCopy);
		}
	}

	public void Add(BlobSaveDictionary value) {
		internalList.Add(value);
	}

	public void Add(BlobSaveList value) {
		internalList.Add(value);
	}

	public void Add(bool value) {
		internalList.Add(value);
	}

	public void Add(byte value) {
		internalList.Add(value);
	}

	public void Add(double value) {
		internalList.Add(value);
	}

	public void Add(short value) {
		internalList.Add(value);
	}

	public void Add(int value) {
		internalList.Add(value);
	}

	public void Add(long value) {
		internalList.Add(value);
	}

	public void Add(sbyte value) {
		internalList.Add(value);
	}

	public void Add(float value) {
		internalList.Add(value);
	}

	public void Add(string value) {
		internalList.Add(value);
	}

	public void Add(ushort value) {
		internalList.Add(value);
	}

	public void Add(uint value) {
		internalList.Add(value);
	}

	public void Add(ulong value) {
		internalList.Add(value);
	}

	/// <summary>
	/// Example: a nested Dictionary&lt;string, object&gt; with deepCopy true becomes a
	/// BlobSaveDictionary built recursively. An unsupported value, or any nested collection when
	/// deepCopy is false, throws NotSupportedException.
	/// </summary>
	private void AddObject(object value, bool deepCopy) {
		if (!BlobSaveCollectionsUtil.IsSupportedType(value)) {
			if (deepCopy) {
				Dictionary<string, object> dictionary = value as Dictionary<string, object>;
				List<object> list = value as List<object>;
				if (dictionary != null) {
					internalList.Add(new BlobSaveDictionary(dictionary.GetEnumerator(), deepCopy));
					return;
				} else if (list != null) {
					internalList.Add(new BlobSaveList(list.GetEnumerator(), deepCopy));
					return;
				}
			}

			throw new NotSupportedException("You may only use BlobSaveDictionary, BlobSaveList, string, bool, null, or a numeric primitive type.");
		}

		internalList.Add(value);
	}

	#region ICollection members

	void ICollection.CopyTo(Array array, int index) {
		// Copies through a snapshot array, so the target array's type must accept every stored
		// item.
		internalList.ToArray().CopyTo(array, index);
	}

	int ICollection.Count {
		get { return internalList.Count; }
	}

	bool ICollection.IsSynchronized {
		get { return ((ICollection)internalList).IsSynchronized; }
	}

	object ICollection.SyncRoot {
		get { return ((ICollection)internalList).SyncRoot; }
	}

	#endregion

	#region IEnumerable members

	IEnumerator IEnumerable.GetEnumerator() {
		return internalList.GetEnumerator();
	}

	#endregion

	#region IList members

	int IList.Add(object value) {
		throw new InvalidOperationException();
	}

	void IList.Clear() {
		throw new InvalidOperationException();
	}

	bool IList.Contains(object value) {
		// Matching uses boxed Equals, so Contains(1) finds a stored int 1 but not a stored long
		// 1L.
		return internalList.Contains(value);
	}

	int IList.IndexOf(object value) {
		return internalList.IndexOf(value);
	}

	void IList.Insert(int index, object value) {
		throw new InvalidOperationException();
	}

	/// <summary>
	/// Reported as fixed-size and read-only to match the throwing mutators, even though the typed
	/// Add overloads can still grow the list.
	/// </summary>
	bool IList.IsFixedSize {
		get { return true; }
	}

	bool IList.IsReadOnly {
		get { return true; }
	}

	void IList.Remove(object value) {
		throw new InvalidOperationException();
	}

	void IList.RemoveAt(int index) {
		throw new InvalidOperationException();
	}

	object IList.this[int index] {
		// An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
		get { return internalList[index]; }
		set { throw new InvalidOperationException(); }
	}
	#endregion

}
