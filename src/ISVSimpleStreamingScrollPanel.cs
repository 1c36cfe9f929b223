/*
 * Feeds a scroll panel: fetches a list through a callback, sizes each cell, fills cell objects.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ISVSimpleStreamingScrollPanel {
	float CellDim(object data);
	void PerformFetch(System.Action<List<object>> callback);
	void PopulateCell(GameObject cell, object data);
}
