/*
 * Builds and wires the client services from a config dictionary. SetUp first copies config values
 * into LTConstants, then installs the web request type and the preference store. It then creates
 * the Dapi client and passes it, along with the key store and session manager, to each service
 * that takes them. The created objects are exposed through virtual properties, so a subclass can
 * swap the web request type, the preference provider or a service.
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
	public class DRAVALIN
	{
		protected bool setup = false;
		protected MonoBehaviour runner;
		protected Dictionary<string, object> config;
		private IPreferenceProvider preferences = null;
		private ILocalizer localizer = null;
		private Type webRequestType = null;

		public DRAVALIN(MonoBehaviour runner, Dictionary<string, object> config = null)
		{
			this.runner = runner;
			// A null config is replaced with an empty dictionary so SetConstants can read from it
			// without null checks.
			this.config = config == null ? new Dictionary<string, object>() : config;
		}

		protected virtual void SetConstants()
		{
			LTConstants.AppId = config.GetOrDefault("appId", LTConstants.AppId);
			LTConstants.DapiUrl = config.GetOrDefault("dapiUrl", LTConstants.DapiUrl);
			LTConstants.DeviceName = config.GetOrDefault("deviceName", LTConstants.DeviceName);
			LTConstants.UserkeyLabel = config.GetOrDefault("userkeyLabel", LTConstants.UserkeyLabel);
			// The client id is looked up with an int fallback and then cast to the enum.
			LTConstants.ClientId = (DRAVALINClientID)config.GetOrDefault("clientId", (int)LTConstants.ClientId);
			LTConstants.GameSkuVersion = SVPlugin.GetBundleVersion();
			LTDebug.showDebugMessages = config.GetOrDefault("showDebug", LTDebug.showDebugMessages);
		}

		public virtual void SetUp()
		{
			// The flag makes SetUp run its body once; a second call does nothing.
			if (!setup)
			{
				setup = true;
				// Constants are set first because later steps read them, such as LTConstants.AppId
				// below.
				SetConstants();

				WebService.SetRequestFactory(WebRequestType);
				Preferences.Initialize(PreferenceProvider);

				// Dapi must exist before the services below, which all receive it; KeyStore and
				// SessionManager are created before DB and LTAuth, which take them as arguments.
				Dapi = DapiClientV2.Singleton;
				KeyStore = LTUserKeyStore.Initialize();
				SessionManager = LTUsersessionManager.Initialize(Dapi);

				Stats = LTTrack.Initialize(Dapi);
				DB = LTDBSyncManager.Initialize(Dapi, KeyStore);
				LTAuth.Initialize(Dapi, SessionManager, KeyStore);
				LTExperimentManager.Initialize(Dapi);
				ZoomManager.Initialize(Dapi);
				LTIdentityManager.Initialize(Dapi);

			LTMiSocial.InitializeWithZLiveAppId(LTConstants.AppId);


			}
		}

		public virtual void TearDown()
		{
		}

		public virtual void Update()
		{
		}

		public virtual DapiClientV2 Dapi { get; protected set; }
		public virtual LTDBSyncManager DB { get; protected set; }
		public virtual LTUserKeyStore KeyStore { get; protected set; }
		public virtual ILocalizer Localizer { get { return ZLoc.instance; } }
		protected virtual IPreferenceProvider PreferenceProvider
		{
			get
			{
				if (preferences == null)
				{
					preferences = new UnityPreferences();
				}
				return preferences;
			}
		}
		public virtual LTUsersessionManager SessionManager { get; protected set; }
		public virtual LTTrack Stats { get; protected set; }
		protected virtual Type WebRequestType
		{
			get
			{
				// The type is set on first read, and the runner is handed to UnityWebRequest as
				// its coroutine runner at that moment.
				if (webRequestType == null)
				{
					webRequestType = typeof(UnityWebRequest);
					UnityWebRequest.CoroutineRunner = runner;
				}

				return webRequestType;
			}
		}
	}
}
