/*
 * Six statuses numbered 0 to 5 in declaration order; InProgress is default.
 */
namespace Ace.ViewModel.Replace
{
	public enum Status
	{
		InProgress,
		Complete,
		Error,
		InvalidReport,
		NoConnection,
		NotFound
	}
}
