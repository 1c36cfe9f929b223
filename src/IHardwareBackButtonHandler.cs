/// <summary>
/// Handles a hardware back press and can change the passed flags by reference.
/// </summary>
public interface IHardwareBackButtonHandler
{
	void OnHardwareBackButtonPressed(ref BackButtonFlags flags);
}
