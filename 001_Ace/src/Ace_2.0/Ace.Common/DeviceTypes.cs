namespace Ace.Common
{
	/// <summary>
	/// Device types.
	/// </summary>
	public enum DeviceTypes
	{
		/// <summary>
		/// Batteries.
		/// </summary>
		Battery,
		/// <summary>
		/// Gateways.
		/// </summary>
		Gateway

	}
}
