using System.Collections.Generic;

namespace CYRINO.Dravalin.LeaderboardsV2Model
{
	/// <summary>
	/// One entry of a leaderboard reply, tagged with the leaderboard, tier and bucket it was found
	/// under.
	/// </summary>
	public class LeaderboardPlayerData : ILoadJson
	{
		public string PlayerId;
		public long Score;
		public string Leaderboard;
		public string Tier;
		public string Bucket;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null || !data.ContainsKey("playerId"))
				return false;
			PlayerId = data.GetOrDefault("playerId", (string)null);
			Score = data.GetOrDefault("score", 0L);
			return true;
		}
	}
}
