/*
 * Feeds a scroll panel in pages by offset and limit, and fills each cell.
 */
using UnityEngine;

public interface ISVStreamingScrollPanel {
	void PerformFetch(int fetchOffset, int fetchLimit, SVStreamingScrollPanelDataManager.FetchDataCallback callback);
	void PopulateCell(GameObject cell, object data);
}
