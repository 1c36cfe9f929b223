/*
 * Sort key plus direction, emitted by FormatSortCriteria as a one-entry {key: "DESC"/"ASC"}
 * object.
 */
namespace CYRINO.Dravalin
{
public static partial class GuildsV2
{
	public class SortCriteria
	{
		public bool Descending;
		public string Key;

		public SortCriteria(string key, bool descending)
		{
			Key = key;
			Descending = descending;
		}
	}
}
}
