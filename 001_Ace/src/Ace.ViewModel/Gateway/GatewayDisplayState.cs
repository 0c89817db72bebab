namespace Ace.ViewModel.Gateway
{
	/// <summary>
	/// State of the connecting process to GW
	/// </summary>
	public enum DisplayState
	{
		/// <summary>
		/// Shares its name with Ace.ViewModel.Common.DisplayState; qualify the namespace when both
		/// are in scope.
		/// </summary>
		Connecting,
		ClearingConfiguration,
		Discarding,
		RemovingPreviousBatteries,
		AddingInstalledBatteries,
		GettingCurrentStatus,
		Completed,
		WaitingForStatusUpdate,
		Failed,
		WritingModemConfiguration,
		GettingModemConfiguration
	}
}
