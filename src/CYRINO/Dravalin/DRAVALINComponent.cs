/*
 * Keeps one DRAVALIN alive across scene loads on a persistent GameObject and exposes its services.
 * It also raises a static per-frame event and matches string keys from outside calls back to
 * registered success and error actions. Initialize, or the Singleton getter, creates the
 * GameObject and adds this component, whose Awake builds and sets up the DRAVALIN from the static
 * DRAVALINConfig. RegisterCallback stores a handler under a new key, and CallbackComplete or
 * CallbackError later runs it and removes it.
 */
using System;
using CYRINO.Dravalin.ZLocalization;
using CYRINO.Dravalin.ZLocalization.Conjugator;
using CYRINO.Dravalin.ZLocalization.Pluralizer;
using CYRINO.Dravalin.ZLocalization.Serializer;
using CYRINO.Dravalin.ZLocalization.Substituter;
using System.Collections.Generic;
using UnityEngine;

namespace CYRINO.Dravalin
{
	/// <summary>
	/// Scene object that owns the single DRAVALIN instance, survives scene loads and routes native
	/// completion callbacks by string key.
	/// </summary>
	public class DRAVALINComponent : MonoBehaviour
	{
		private const float MINIMUM_UPDATE_DELAY = 0.1f;
		private const float MAXIMUM_UPDATE_DELAY = 1.701412E+38f;

		public static event Action PerFrameUpdate;
		public static Dictionary<string, object> DRAVALINConfig;

		private static DRAVALINComponent singleton;
		private DRAVALIN dravalin;

		public LTDBSyncManager DB { get { return dravalin.DB; } }
		public LTUserKeyStore KeyStore { get { return dravalin.KeyStore; } }
		public ILocalizer Localizer { get { return dravalin.Localizer; } }
		public bool ProfilerEnabled
		{
			get { return false; }
			set { if (value && mProfilerConfig == null) { mProfilerConfig = new Dictionary<string, object>(); mProfilerConfig.Add("CiproToProd", true); } }
		}
		public LTUsersessionManager SessionManager { get { return dravalin.SessionManager; } }
		public static DRAVALINComponent Singleton
		{
			get
			{
				if (singleton == null)
				{
					// The first read creates the GameObject and component using whatever
					// DRAVALINConfig is set at that moment.
					singleton = Initialize();
				}

				return singleton;
			}

		}
		public LTTrack Stats { get { return dravalin.Stats; } }
		private LTTrack ztrack;

		private Dictionary<string, object> mProfilerConfig;

		protected virtual void Awake()
		{
			// DRAVALINConfig must be assigned before AddComponent, because Awake runs inside that call
			// and reads it.
			if (dravalin == null)
			{
				// This component is passed as the runner that DRAVALIN gives to UnityWebRequest
				// for its coroutines.
				dravalin = new DRAVALIN(this, DRAVALINConfig);
				dravalin.SetUp();
			}
		}

		public void CallbackComplete(string key)
		{
			HandleCallback(key, true);
		}

		public void CallbackError(string key)
		{
			HandleCallback(key, false);
		}

		private void HandleCallback(string key, bool payload)
		{
			if (!string.IsNullOrEmpty(key))
			{
				object o;

				// The entry is removed before it runs, so each key fires at most once; an unknown
				// or already used key leaves o null, and nothing happens.
				if ((_callbacks.TryGetValue(key, out o)))
				{
					_callbacks.Remove(key);
				}

				if (o != null)
				{
					var action = o as Action<bool>;

					if (action != null)
						action(payload);
				}
			}
		}

		public static DRAVALINComponent Initialize()
		{
			return Initialize(null);
		}

		public static DRAVALINComponent Initialize(Dictionary<string, object> dravalinConfig)
		{
			return Initialize(null, dravalinConfig);
		}

		/// <summary>
		/// dravalinType is not used. A config passed after the singleton exists is ignored.
		/// </summary>
		public static DRAVALINComponent Initialize(Type dravalinType, Dictionary<string, object> dravalinConfig)
		{
			if (singleton == null)
			{
				if (dravalinConfig != null)
				{
					// Only a non-null config replaces the static one, so a config assigned earlier
					// to DRAVALINConfig survives a call made with null.
					DRAVALINConfig = dravalinConfig;
				}

				GameObject go = new GameObject("DRAVALIN");

				singleton = go.AddComponent<DRAVALINComponent>();
				DontDestroyOnLoad(go);
			}

			return singleton;
		}

		private void OnApplicationPause(bool pause)
		{
			LTMiSocial.Pause(pause);
		}

		private void OnDestroy()
		{
			// Clears every subscriber so that handlers do not outlive the component.
			PerFrameUpdate = null;
		}

		private static int callbackKey = 0;
		private static Dictionary<string, object> _callbacks = new Dictionary<string, object>();
		public static string RegisterCallback(Action callback, Action error)
		{
			// Keys are the decimal text of a static counter shared by all registrations: the first
			// call returns "0", the next "1".
			string key = Convert.ToString(callbackKey++);
			// Wraps the pair into one Action<bool> so HandleCallback can choose the branch from a
			// single flag.
			Action<bool> action = ok =>
			{
				if (ok)
				{
					callback();
				}
				else
				{
					error();
				}
			};

			_callbacks[key] = action;

			return key;
		}

		public void SetProfilerConfig(Dictionary<string, object> config)
		{
			mProfilerConfig = config;
		}

		public void StartProfilerLogging()
		{
		}

		protected virtual void Update()
		{
			if (DRAVALINComponent.PerFrameUpdate != null)
				DRAVALINComponent.PerFrameUpdate();
		}
	}
}
