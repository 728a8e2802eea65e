// Stand-in for InControl's InputControlType: the controls of the stand-in device.
namespace InControl
{
	public enum InputControlType
	{
		LeftStickX,
		LeftStickY,
		RightStickX,
		RightStickY,
		Action1,
		Action2,
		Action3,
		Action4,
		LeftBumper,
		RightBumper
	}
}
