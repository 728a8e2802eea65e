namespace InControl
{
	/// <summary>
	/// Listens for input and produces a binding source from it.
	/// </summary>
	public interface BindingSourceListener
	{
		void Reset();
		/// <summary>
		/// Takes the listen options and the device to listen on, and returns a binding source.
		/// </summary>
		BindingSource Listen( BindingListenOptions listenOptions, InputDevice device );
	}
}
