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
		/// Battery (the QR code strip of a battery, which configures it).
		/// </summary>
		BatteryConfigurationStrip = Battery,
		/// <summary>
		/// Gateways.
		/// </summary>
		Gateway

	}
}
