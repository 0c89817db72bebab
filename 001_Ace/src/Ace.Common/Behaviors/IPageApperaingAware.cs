/*
 * Paired callbacks for page appearing and disappearing; neither takes arguments.
 */
namespace Ace.Common.Behaviors
{
	public interface IPageApperaingAware
	{
		void OnPageAppearing();
		void OnPageDisappearing();
	}
}
