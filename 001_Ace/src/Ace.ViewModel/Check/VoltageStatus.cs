namespace Ace.ViewModel.Check
{
	/// <summary>
	/// Status based on voltage levels
	/// </summary>
	public enum VoltageStatus
	{
		/// <summary>
		/// DontInstall is first, so an unset status reads as DontInstall.
		/// </summary>
		DontInstall,
		Charge,
		Ok
	}
}
