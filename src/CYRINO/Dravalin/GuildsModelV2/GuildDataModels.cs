/*
 * Maps parsed JSON, given as Dictionary<string, object> and List<object> trees, into typed guild,
 * membership, player and session models, and turns request parameters back into such dictionaries.
 * Each LoadJson returns false when its input is not the shape it expects; otherwise it fills its
 * fields through the shared dictionary helpers. FullGuildDataModel and the generic wrappers nest
 * other models by handing sub-dictionaries to the same loaders. Fields set before a false return
 * keep their values, so a caller should discard a model whose load failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYRINO.Dravalin.GuildsModelV2
{
	public class GenericDataModel : ILoadJson
	{
		public Dictionary<string, object> Data;

		public bool LoadJson(object obj)
		{
			// Keeps the whole object as it is; any input that is not a dictionary leaves Data null
			// and fails.
			Data = obj as Dictionary<string, object>;
			return Data != null;
		}
	}

	public class StringDataModel : ILoadJson
	{
		public List<string> Values;

		public bool LoadJson(object obj)
		{
			var list = obj as List<object>;
			// A list becomes one string per element through Convert.ToString, and a lone string
			// becomes a one-element list. Any other input, null included, leaves Values null and
			// fails the load. For example [1, "a"] gives "1" and "a", and a null element gives an
			// empty string.
			Values = list != null ? list.Select(v => Convert.ToString(v)).ToList() : obj is string ? new List<string> { (string)obj } : null;
			return Values != null;
		}
	}

	public class GuildIdDataModel : ILoadJson
	{
		public string GuildId;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null)
				return false;
			// Succeeds for any dictionary even when it has no guildId, so a caller must check
			// GuildId itself.
			GuildId = data.GetOrDefault("guildId", (string)null);
			return true;
		}
	}

	public class GuildApplicationConfigDataModel : ILoadJson
	{
		public int MaxMembers;
		public string DefaultRole;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null)
				return false;
			MaxMembers = data.GetOrDefault("maxMembers", 0);
			DefaultRole = data.GetOrDefault("defaultRole", (string)null);
			return true;
		}

		public object ToJson()
		{
			// Writes the same keys LoadJson reads, so a config written here loads back into equal
			// fields.
			return new Dictionary<string, object> { { "maxMembers", MaxMembers }, { "defaultRole", DefaultRole } };
		}
	}

	public class GuildCreateParameters
	{
		public string Name;
		public GuildInviteStatus InviteStatus;
		public string CreatorPlayerId { get; set; }

		public object ToJson()
		{
			// The invite status goes out by enum name, the form GuildDataModel.LoadJson parses
			// back.
			return new Dictionary<string, object> { { "name", Name }, { "inviteStatus", InviteStatus.ToString() }, { "creatorPlayerId", CreatorPlayerId } };
		}
	}

	public class CurrencyActionParameters
	{
		public string Currency;
		public long Amount;

		public object ToJson()
		{
			return new Dictionary<string, object> { { "currency", Currency }, { "amount", Amount } };
		}
	}

	public class GuildDataModel : ILoadJson
	{
		public string Id;
		public string Name;
		public GuildInviteStatus InviteStatus;
		public int MemberCount;
		public Dictionary<string, object> Attributes;
		public Dictionary<string, object> Meta;

		public virtual bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null)
				return false;
			Id = data.GetOrDefault("id", (string)null);
			Name = data.GetOrDefault("name", (string)null);
			// A missing status reads as OPEN. A value that is not an exact enum name makes
			// TryParse leave InviteStatus at the enum's default, and the load does not fail.
			Enum.TryParse(data.GetOrDefault("inviteStatus", "OPEN"), out InviteStatus);
			MemberCount = data.GetOrDefault("memberCount", 0);
			Attributes = data.GetDictionary("attributes");
			Meta = data.GetDictionary("meta");
			// Only the id decides success; the other fields are filled even when it is missing.
			return Id != null;
		}
	}

	public class FullGuildDataModel : GuildDataModel
	{
		public List<GuildMembershipDataModel> Members;
		public Dictionary<string, long> Currencies;

		public override bool LoadJson(object obj)
		{
			if (!base.LoadJson(obj))
				return false;
			// This cast cannot fail, because the base load has already returned false for anything
			// that is not a dictionary.
			var data = (Dictionary<string, object>)obj;
			Members = data.GetModels<GuildMembershipDataModel>("members");
			Currencies = data.GetLongs("currencies");
			return true;
		}
	}

	public class GuildCurrencyTransactionDataModel : ILoadJson
	{
		public Dictionary<string, long> Currencies;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null)
				return false;
			Currencies = data.GetLongs("currencies");
			return true;
		}
	}

	public class GuildMembershipDataModel : ILoadJson
	{
		public string PlayerId;
		public string GuildId;
		public List<string> Roles;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null)
				return false;
			PlayerId = data.GetOrDefault("playerId", (string)null);
			GuildId = data.GetOrDefault("guildId", (string)null);
			Roles = data.GetStrings("roles");
			// A membership without a playerId fails, even though its other fields are already set.
			return PlayerId != null;
		}
	}

	public class GuildMembersDataModel : ILoadJson
	{
		public List<GuildMembershipDataModel> Members;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null)
				return false;
			// Loads each entry with the same membership model that FullGuildDataModel uses for its
			// members.
			Members = data.GetModels<GuildMembershipDataModel>("members");
			return true;
		}
	}

	public class GuildBannedUsersDataModel : ILoadJson
	{
		public List<string> PlayerIds;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null)
				return false;
			PlayerIds = data.GetStrings("banned");
			return true;
		}
	}

	public class GuildPendingUsersDataModel : ILoadJson
	{
		public List<string> Requests;
		public List<string> Invites;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null)
				return false;
			Requests = data.GetStrings("requests");
			Invites = data.GetStrings("invites");
			return true;
		}
	}

	public class PlayerDataModel : ILoadJson
	{
		public string PlayerId;
		public string GuildId;
		public bool SystemBanned;
		public Dictionary<string, object> Attributes;
		public Dictionary<string, object> Meta;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null)
				return false;
			PlayerId = data.GetOrDefault("playerId", (string)null);
			GuildId = data.GetOrDefault("guildId", (string)null);
			SystemBanned = data.GetOrDefault("systemBanned", false);
			Attributes = data.GetDictionary("attributes");
			Meta = data.GetDictionary("meta");
			return PlayerId != null;
		}
	}

	public class SessionStartDataModel : ILoadJson
	{
		public PlayerDataModel Player;
		public FullGuildDataModel Guild;
		public List<string> Invites;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			// The player is required: a missing or unloadable player fails the whole session
			// start.
			if (data == null || !DataModelHelpers.LoadJsonOrDefault(data.GetDictionary("player"), out Player))
				return false;
			// The guild is optional and its load result is ignored, so a player without a guild
			// still loads successfully.
			DataModelHelpers.LoadJsonOrDefault(data.GetDictionary("guild"), out Guild);
			Invites = data.GetStrings("invites");
			return true;
		}
	}

	public class CreatedObject<TData> : ILoadJson where TData : ILoadJson, new()
	{
		public string Id;
		public TData Object;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null)
				return false;
			Id = data.GetOrDefault("id", (string)null);
			// Success follows only the nested object's load, not whether an id was present.
			return DataModelHelpers.LoadJsonOrDefault(data.GetDictionary("object"), out Object);
		}
	}

	public class SearchResultSet<TData> : ILoadJson where TData : ILoadJson, new()
	{
		public int Total;
		public List<TData> Results;

		public bool LoadJson(object obj)
		{
			var data = obj as Dictionary<string, object>;
			if (data == null)
				return false;
			// Total is read as given and is not checked against the number of results.
			Total = data.GetOrDefault("total", 0);
			Results = data.GetModels<TData>("results");
			return true;
		}
	}
}
