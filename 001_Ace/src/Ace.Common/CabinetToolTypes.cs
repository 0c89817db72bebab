namespace Ace.Common
{
	/// <summary>
	/// Cabinet tool types.
	/// </summary>
	public enum CabinetToolTypes
	{
		/// <summary>
		/// Torque tool.
		/// </summary>
		TorqueTool,

		/// <summary>
		/// Manual.
		/// </summary>
		Manual
	}
}
