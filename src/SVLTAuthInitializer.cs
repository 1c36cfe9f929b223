using System.Collections;
using CYRINO.Dravalin;
using UnityEngine;

/// <summary>
/// Start-up step that ends once the device session is in place.
/// </summary>
public class SVLTAuthInitializer : MonoBehaviour
{
	private void Awake()
	{
		SVStartupManager.AddInitializer(StartupInitializer, new object[] { typeof(SVZDKInitializer) });
	}

	private IEnumerator StartupInitializer()
	{
		while (DapiClientV2.Singleton.CurrentSessionObject == null)
		{
			yield return null;
		}
	}
}
