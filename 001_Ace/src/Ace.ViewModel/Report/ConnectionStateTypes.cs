namespace Ace.ViewModel.Check
{
	/// <summary>
	/// Device connection state.
	/// </summary>
	public enum ConnectionState
	{
		/// <summary>
		/// Disconnected state.
		/// </summary>
		Disconnected,

		/// <summary>
		/// Disconnecting process.
		/// </summary>
		Disconnecting,

		/// <summary>
		/// Connection state.
		/// </summary>
		Connecting,

		/// <summary>
		/// Connected state.
		/// </summary>
		Connected,

		/// <summary>
		/// Failed to connect the device.
		/// </summary>
		ConnectedFailed,

		/// <summary>
		/// Scanning for a device.
		/// </summary>
		Scanning
	}
}
