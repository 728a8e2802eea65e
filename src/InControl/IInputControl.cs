namespace InControl
{
	/// <summary>
	/// A common interface for analog and button input controls to implement.
	/// </summary>
	public interface IInputControl
	{
		bool HasChanged { get; }

		/// <summary>
		/// IsPressed is the current state. WasPressed and WasReleased report transitions.
		/// </summary>
		bool IsPressed { get; }

		bool WasPressed { get; }

		bool WasReleased { get; }
	}
}
