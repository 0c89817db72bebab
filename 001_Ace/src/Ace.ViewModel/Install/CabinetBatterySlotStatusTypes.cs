namespace Ace.ViewModel.Install
{
	/// <summary>
	/// Cabinet battery slot statuses
	/// </summary>
	public enum CabinetBatterySlotStatusTypes
	{
		/// <summary>
		/// Empty is first and is therefore the value of an unset slot status.
		/// </summary>
		Empty,
		InProgress,
		HasBattery,
		Warning,
		Error,
	}
}
