using System.Collections;
using CYRINO.Dravalin;
using UnityEngine;

/// <summary>
/// Start-up step that brings up the toolkit with DRAVALINComponent.DRAVALINConfig, and the Play
/// Games SDK before the first scene.
/// </summary>
public class SVZDKInitializer : MonoBehaviour
{
	private void Awake()
	{
		SVStartupManager.AddInitializer(StartupInitializer, new object[0]);
	}

	private IEnumerator StartupInitializer()
	{
		DRAVALINComponent.Initialize();
		PlayGameAPI.Init(null, null);
		yield break;
	}
}
