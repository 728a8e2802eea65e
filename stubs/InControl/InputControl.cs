// Stand-in for InControl's InputControl: one control's value and pressed state per update tick.
using UnityEngine;

namespace InControl
{
	public class InputControl
	{
		/// Raw value set by InputDevice.SetControlValue, committed at the next InputManager.Update.
		internal float mPendingValue;

		bool mState;
		bool mLastState;

		public float Value { get; private set; }
		public ulong UpdateTick { get; private set; }

		public bool IsPressed { get { return mState; } }
		/// Pressed this tick and not the tick before.
		public bool WasPressed { get { return mState && !mLastState; } }
		/// Released this tick after being pressed the tick before.
		public bool WasReleased { get { return !mState && mLastState; } }

		public void UpdateWithState(bool state, ulong updateTick, float deltaTime)
		{
			Commit(state, state ? 1f : 0f, updateTick);
		}

		public void UpdateWithValue(float value, ulong updateTick, float deltaTime)
		{
			Commit(Mathf.Abs(value) > 0.5f, value, updateTick);
		}

		/// A newer tick first moves the current state to the previous one; a later call in the same
		/// tick replaces the current state; older ticks are ignored.
		void Commit(bool state, float value, ulong updateTick)
		{
			if (updateTick < UpdateTick) return;
			if (updateTick > UpdateTick)
			{
				mLastState = mState;
				UpdateTick = updateTick;
			}
			mState = state;
			Value = value;
		}

		public static implicit operator float(InputControl control) { return control.Value; }
	}
}
