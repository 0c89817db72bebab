/*
 * Three statuses; Default has value zero, so it is the unassigned state.
 */
namespace Ace.ViewModel
{
	public enum StatusTypes
	{
		Default,
		Wrong,
		Correct
	}
}
