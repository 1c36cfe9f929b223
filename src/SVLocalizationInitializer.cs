using System.Collections;
using CYRINO.Dravalin.ZLocalization.Command;
using UnityEngine;

/// <summary>
/// Start-up step that installs the game's strings for localeCode, from the string package
/// shipped as Resources/Strings/{localeCode}.
/// </summary>
public class SVLocalizationInitializer : MonoBehaviour
{
	public string localeCode = "en_US";

	private void Awake()
	{
		SVStartupManager.AddInitializer(StartupInitializer, new object[0]);
	}

	private IEnumerator StartupInitializer()
	{
		TextAsset strings = Resources.Load<TextAsset>("Strings/" + localeCode);
		new ConfigureLocalization().Execute(localeCode, strings == null ? null : strings.text);
		yield break;
	}
}
