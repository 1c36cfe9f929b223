/*
 * Handles memory warnings by logging the first one with resident memory, player level and device
 * details, then asking the plugin to free memory on each warning. At Awake it registers a startup
 * step with the startup manager, listing SVZDKInitializer as required.
 */
using UnityEngine;
using System.Collections;
using CYRINO.Dravalin;

public class CrittercismStartupComponent : MonoBehaviour {
	private bool receivedMemoryWarning = false;

	public void appDidReceiveMemoryWarning(string message)
	{
		// Only the first warning is logged, but freeing memory is attempted on every warning.
		if (!receivedMemoryWarning)
		{
			receivedMemoryWarning=true;
			float memoryUsage=0.0f;
			// Resident bytes in MiB; for example, 104857600 bytes gives 100.
			memoryUsage=SVPlugin.GetMemoryResidentBytes() / (1024.0f*1024.0f);

			string levelString = SVLevelManager.Instance == null ? "NA" : SVLevelManager.Instance.Level.ToString();
			LTDebug.SplunkLogSampled("Player level "+levelString+", "+memoryUsage+" MB "+"\"" + SVPlugin.GetManufacturer() + "\" \"" + SVPlugin.GetModel() + "\" \"" + SystemInfo.operatingSystem + "\"", "MemoryWarning", message);
		}
		SVPlugin.AttemptToFreeMemory();
	}

	void Awake () {
		object[] requiredInitializers={typeof(SVZDKInitializer)};
		SVStartupManager.AddInitializer(StartupInitializer, requiredInitializers);
	}
	
	private IEnumerator StartupInitializer() {
		UserKeyData data=LTUserKeyStore.Singleton.RetrieveStoredUserKeyData();
		// The username is set only when a stored player id exists.
		if (data.playerId != null)
		{
			SVCrittercism.CrittercismSetUsername(data.playerId);
		}

		// This ends the iterator at once, so the step finishes without waiting.
		yield break;
	}	
}
