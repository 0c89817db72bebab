namespace Ace.Common
{
	/// <summary>
	/// Power domain types.
	/// </summary>
	public enum PowerDomainStatusTypes
	{
		/// <summary>
		/// In progress.
		/// </summary>
		InProgress,

		/// <summary>
		/// Done.
		/// </summary>
		Done
	}
}
