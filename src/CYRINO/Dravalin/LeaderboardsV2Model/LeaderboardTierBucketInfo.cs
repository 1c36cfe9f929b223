/*
 * Flattens a nested leaderboard response into one list of player entries. The top map is keyed by
 * leaderboard, each value is a map keyed by tier, and a tier holds either an entry list directly
 * or a map of bucket keys to entry lists. Each entry is loaded through its own LoadJson and
 * stamped with the keys it was found under.
 */
using System.Collections.Generic;

namespace CYRINO.Dravalin.LeaderboardsV2Model
{
	public class LeaderboardTierBucketInfo : ILoadJson
	{
		public List<LeaderboardPlayerData> Entries = new List<LeaderboardPlayerData>();

		public bool LoadJson(object data)
		{
			Dictionary<string, object> dataDict = data as Dictionary<string, object>;

			if (dataDict == null)
			{
				return false;
			}

			foreach (KeyValuePair<string, object> leaderboardKeyValuePair in dataDict)
			{
				Dictionary<string, object> tiersDict = leaderboardKeyValuePair.Value as Dictionary<string, object>;

				// Values of the wrong shape at any level are skipped without failing the load.
				if (tiersDict != null)
				{
					foreach (KeyValuePair<string, object> tierKeyValuePair in tiersDict)
					{
						List<object> entryList = tierKeyValuePair.Value as List<object>;
						Dictionary<string, object> bucketDict = tierKeyValuePair.Value as Dictionary<string, object>;

						if (entryList != null)
						{
							foreach (object entry in entryList)
							{
								var entryData = new LeaderboardPlayerData();

								// One failed entry ends the load with false, but entries added
								// before it stay in Entries.
								if (!entryData.LoadJson(entry))
								{
									return false;
								}

								entryData.Leaderboard = leaderboardKeyValuePair.Key;
								// Entries from a direct tier list leave Bucket unset.
								entryData.Tier = tierKeyValuePair.Key;
								Entries.Add(entryData);
							}
						}
						else if (bucketDict != null)
						{
							foreach (KeyValuePair<string, object> bucketKeyValuePair in bucketDict)
							{
								entryList = bucketKeyValuePair.Value as List<object>;
							
								if (entryList != null)
								{
									foreach (object entry in entryList)
									{
										var entryData = new LeaderboardPlayerData();

										if (!entryData.LoadJson(entry))
										{
											return false;
										}

										entryData.Leaderboard = leaderboardKeyValuePair.Key;
										entryData.Tier = tierKeyValuePair.Key;
										entryData.Bucket = bucketKeyValuePair.Key;
										Entries.Add(entryData);
									}
								}
							}
						}
					}
				}
			}

			return true;
		}
	}
}
