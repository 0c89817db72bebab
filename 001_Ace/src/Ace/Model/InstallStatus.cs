namespace Ace.Model
{
	/// <summary>
	/// Install status.
	/// </summary>
	public enum InstallStatus
	{
		/// <summary>
		/// No battery in this ID.
		/// </summary>
		Empty,
		/// <summary>
		/// A battery was removed. Nothing installed. We need a new battery.
		/// </summary>
		Previous,
		/// <summary>
		/// A battery is installed.
		/// </summary>
		Installed,
		/// <summary>
		/// A battery was installed but has now been removed.
		/// </summary>
		Removed,
		/// <summary>
		/// No installation has happened (yet).
		/// </summary>
		InProgress,
		/// <summary>
		/// A battery was added with a warning.
		/// </summary>
		InstalledWithWarning,
		/// <summary>
		/// Something went wrong.
		/// </summary>
		Error
	}
}
