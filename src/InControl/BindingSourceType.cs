namespace InControl
{
	/// <summary>
	/// These are the possible input binding source types.
	/// </summary>
	public enum BindingSourceType
	{
		/// <summary>
		/// None is 0, so a default-initialised field reads as no binding.
		/// </summary>
		None = 0,
		DeviceBindingSource = 1,
		KeyBindingSource = 2,
		MouseBindingSource = 3
	}
}
