// Stand-in for the Google Play Games plug-in (not the real one): a sign-in service for this
// device's player against the stand-in that STAND_IN_HOSTS names, and the player's achievements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public class Achievement : IAchievement
	{
		public string Id;
		public double PercentCompleted;

		public string id { get { return Id; } }
		public double percentCompleted { get { return PercentCompleted; } }
	}
}

namespace GooglePlayGames.OurUtils
{
	public static class PlayGamesHelperObject
	{
		public static void CreateObject()
		{
			if (GameObject.Find("PlayGamesHelperObject") == null)
				UnityEngine.Object.DontDestroyOnLoad(new GameObject("PlayGamesHelperObject"));
		}
	}
}

namespace GooglePlayGames
{
	using GooglePlayGames.BasicApi;

	public sealed class PlayGamesPlatform : ISocialPlatform, ILocalUser
	{
		private readonly List<Achievement> achievements = new List<Achievement>();
		private string token;

		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return this; } }
		public bool authenticated { get { return token != null; } }
		public string id { get; private set; }
		public string userName { get; private set; }

		/// <summary>The signed-in player's access token; null before sign-in.</summary>
		public string GetToken()
		{
			return token;
		}

		/// <summary>Signs in this device's player.</summary>
		public void Authenticate(Action<bool> callback)
		{
			var device = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).Substring(0, 16);
			var request = new HTTP.Request("POST", "https://games.googleapis.com/signin",
				Encoding.UTF8.GetBytes("device=" + HTTP.URL.Encode(device) + "&name=" + HTTP.URL.Encode(Environment.UserName)));
			request.headers.Add("Content-Type", "application/x-www-form-urlencoded");
			request.Send(r =>
			{
				var answer = r.response == null || r.response.status != 200 ? null : CYRINO.Dravalin.ZMiniJSON.Json.Deserialize(r.response.Text) as Dictionary<string, object>;
				if (answer != null)
				{
					id = (string)answer["playerId"];
					userName = (string)answer["displayName"];
					token = (string)answer["token"];
				}
				callback(answer != null);
			});
		}

		/// <summary>
		/// Answers at once from the list that ReportProgress fills, whereas the plug-in loads the
		/// player's achievements from Google Play Games services.
		/// </summary>
		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback(achievements.Cast<IAchievement>().ToArray());
		}

		/// <summary>Keeps the highest progress reported for each achievement of the signed-in player.</summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!authenticated)
			{
				callback(false);
				return;
			}
			// Progress stays in this in-memory list and is not sent anywhere, unlike the plug-in,
			// which reports it to Google Play Games services.
			var achievement = achievements.FirstOrDefault(a => a.Id == achievementID);
			if (achievement == null)
				achievements.Add(achievement = new Achievement { Id = achievementID });
			achievement.PercentCompleted = Math.Max(achievement.PercentCompleted, Math.Min(100, progress));
			callback(true);
		}
	}
}
