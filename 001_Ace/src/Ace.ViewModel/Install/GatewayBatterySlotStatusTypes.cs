namespace Ace.ViewModel.Install
{
	/// <summary>
	/// Gateway battery slot statuses
	/// </summary>
	public enum GatewayBatterySlotStatusTypes
	{
		/// <summary>
		/// Empty is first, so an unset gateway slot status reads as Empty.
		/// </summary>
		Empty,
		Unknown,
		Connected,
		Error,
		NotABattByte
	}
}
