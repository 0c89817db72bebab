namespace Ace.Common
{
	/// <summary>
	/// Site types.
	/// </summary>
	public enum SiteStatusTypes
	{
		/// <summary>
		/// In progress.
		/// </summary>
		InProgress,

		/// <summary>
		/// Done.
		/// </summary>
		Done,

		/// <summary>
		/// Uploaded.
		/// </summary>
		Uploaded

	}
}
