namespace Ace.Common.TableView
{
	/// <summary>
	/// Enum for alignment contained in table view
	/// </summary>
	public enum AceTableViewContentAlignment
	{
		/// <summary>
		/// Default is first, so an unset field of this type holds Default.
		/// </summary>
		Default,
		Center
	}
}
