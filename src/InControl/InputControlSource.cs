namespace InControl
{
	/// <summary>
	/// Provides a way for getting value and state from input control sources.
	/// </summary>
	public interface InputControlSource
	{
		/// <summary>
		/// Both readings are taken against the device passed in, not a stored one.
		/// </summary>
		float GetValue( InputDevice inputDevice );
		bool GetState( InputDevice inputDevice );
	}
}
