using UnityEngine;

/// <summary>
/// Simple script that sends messages when certain keys are pressed.
/// </summary>

[AddComponentMenu("Game/UI/Button Key Binding")]
public class UIButtonKeyBinding : MonoBehaviour
{
	public KeyCode keyCode;

	void Update()
	{
		// Ignored while a text input has focus, so typing the key does not fire the button.
		if (!UICamera.inputHasFocus && keyCode != KeyCode.None)
		{
			if (UnityEngine.Input.GetKeyDown(keyCode))
			{
				SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			}

			if (UnityEngine.Input.GetKeyUp(keyCode))
			{
				SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
				// Release sends OnPress(false) before OnClick, in the same order as a pointer
				// click.
				SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
