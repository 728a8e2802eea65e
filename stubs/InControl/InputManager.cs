// Stand-in for InControl's InputManager (the active device and the update tick) and InControlManager (its scene component).
using UnityEngine;

namespace InControl
{
	public static class InputManager
	{
		public static InputDevice ActiveDevice { get; private set; } = new InputDevice("Keyboard/Mouse");

		public static ulong CurrentTick { get; private set; }

		/// Stand-in only (StandIn.Reset): a fresh device with no control set, at tick 0.
		internal static void Reset()
		{
			ActiveDevice = new InputDevice("Keyboard/Mouse");
			CurrentTick = 0;
		}

		/// Advances the tick and commits every control's pending value.
		public static void Update()
		{
			CurrentTick++;
			ActiveDevice.Update(CurrentTick, Time.deltaTime);
		}
	}

	/// Created first in the scene, so the input is updated before the game reads it.
	public class InControlManager : MonoBehaviour
	{
		void Update() { InputManager.Update(); }
	}
}
