using System.Collections.Generic;

namespace CYRINO.Dravalin
{
	/// <summary>
	/// Keeps one session a network; the session added last is the one DAPI calls are made as.
	/// </summary>
	public class LTUsersessionManager
	{
		private readonly DapiClientV2 dapi;
		private readonly Dictionary<ZDKSNID, LTUsersession> sessions = new Dictionary<ZDKSNID, LTUsersession>();

		public static LTUsersessionManager Singleton { get; private set; }

		private LTUsersessionManager(DapiClientV2 dapi)
		{
			this.dapi = dapi;
		}

		public static LTUsersessionManager Initialize(DapiClientV2 dapi)
		{
			if (Singleton == null)
				Singleton = new LTUsersessionManager(dapi);
			return Singleton;
		}

		public void AddSession(LTUsersession session)
		{
			sessions[session.SnId] = session;
			dapi.SetToUserContext(session);
		}

		/// <summary>
		/// The session on that network, or null; a suspended one only when includeSuspended.
		/// </summary>
		public LTUsersession GetSession(ZDKSNID snId, bool includeSuspended)
		{
			LTUsersession session;
			if (!sessions.TryGetValue(snId, out session) || (session.Suspended && !includeSuspended))
				return null;
			return session;
		}
	}
}
