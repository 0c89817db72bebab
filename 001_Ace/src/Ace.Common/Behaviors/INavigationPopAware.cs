/*
 * Internal single-method contract; only types in this assembly can implement it.
 */
namespace Ace.Common.Behaviors
{
	internal interface INavigationPopAware
	{
		void PagePopped();
	}
}
