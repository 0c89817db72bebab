/*
 * Four statuses with values 0 to 3; InProgress is the default value.
 */
namespace Ace.ViewModel.Report
{
	public enum Status
	{
		InProgress,
		Complete,
		Error,
		NoConnection
	}
}
