// Stand-in for InControl's InputDevice: one device whose control values the player sets.
using System;

namespace InControl
{
	public class InputDevice
	{
		readonly InputControl[] mControls = new InputControl[Enum.GetValues(typeof(InputControlType)).Length];

		public InputDevice(string name)
		{
			Name = name;
			for (int i = 0; i < mControls.Length; i++) mControls[i] = new InputControl();
			LeftStick = new TwoAxisInputControl(LeftStickX, LeftStickY);
			RightStick = new TwoAxisInputControl(RightStickX, RightStickY);
		}

		public string Name { get; set; }

		public InputControl GetControl(InputControlType control) { return mControls[(int)control]; }

		public InputControl LeftStickX { get { return GetControl(InputControlType.LeftStickX); } }
		public InputControl LeftStickY { get { return GetControl(InputControlType.LeftStickY); } }
		public InputControl RightStickX { get { return GetControl(InputControlType.RightStickX); } }
		public InputControl RightStickY { get { return GetControl(InputControlType.RightStickY); } }
		public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
		public InputControl Action2 { get { return GetControl(InputControlType.Action2); } }
		public InputControl Action3 { get { return GetControl(InputControlType.Action3); } }
		public InputControl Action4 { get { return GetControl(InputControlType.Action4); } }
		public InputControl LeftBumper { get { return GetControl(InputControlType.LeftBumper); } }
		public InputControl RightBumper { get { return GetControl(InputControlType.RightBumper); } }

		public TwoAxisInputControl LeftStick { get; private set; }
		public TwoAxisInputControl RightStick { get; private set; }
		/// The stand-in device has no d-pad: Direction is the left stick.
		public TwoAxisInputControl Direction { get { return LeftStick; } }

		/// Stand-in only: sets the raw value that the next InputManager.Update commits.
		public void SetControlValue(InputControlType control, float value) { GetControl(control).mPendingValue = value; }

		internal void Update(ulong updateTick, float deltaTime)
		{
			foreach (InputControl control in mControls) control.UpdateWithValue(control.mPendingValue, updateTick, deltaTime);
		}
	}
}
