using UnityEngine;

public class CrittercismInit : MonoBehaviour {

	#if UNITY_ANDROID && !NO_ANDROID_CODE
	private const string CrittercismAppID  = "YOUR_CRITTERCISM_APP_ID";

	private const bool bDelaySendingAppLoad = false;
	private const bool bShouldCollectLogcat = false;

	private string CustomVersionName = "1.0";
	#endif // UNITY_ANDROID
	
	// Use this for initialization
	void Awake () {
		#if UNITY_ANDROID && !NO_ANDROID_CODE
		CustomVersionName = SVPlugin.GetBundleVersion();
		CrittercismAndroid.Init(CrittercismAppID, bDelaySendingAppLoad, bShouldCollectLogcat, CustomVersionName);

		// Once Crittercism is initialized, this object has outlived its 
		// purpose, so toss it.
		Destroy(this);
		#endif // UNITY_ANDROID
	}
	
	void Update () {
		#if UNITY_ANDROID && !NO_ANDROID_CODE
		CrittercismAndroid.Update();
		#endif
	}
}
