namespace Ace.Common
{
	/// <summary>
	/// Placement types.
	/// </summary>
	public enum PlacementTypes
	{
		/// <summary>
		/// Indoor types.
		/// </summary>
		Indoor,

		/// <summary>
		/// Outdoor types.
		/// </summary>
		Outdoor
	}
}
