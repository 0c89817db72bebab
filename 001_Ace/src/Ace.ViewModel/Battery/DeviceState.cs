namespace Ace.ViewModel.Battery
{
	/// <summary>
	/// Device state.
	/// </summary>
	public enum DeviceState
	{
		/// <summary>
		/// Waiting. Input not given.
		/// </summary>
		Waiting,
		/// <summary>
		/// Performing operation (connecting/fetching...).
		/// </summary>
		PerformingOperation,
		/// <summary>
		/// Failed with connecting to the device.
		/// </summary>
		ConnectionFailed,
		/// <summary>
		/// Failed with operation that was performed on the device.
		/// </summary>
		OperationFailed,
		/// <summary>
		/// Succesfull operation on the device.
		/// </summary>
		Complete
	}
}
