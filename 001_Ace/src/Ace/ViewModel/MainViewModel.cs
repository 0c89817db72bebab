/*
 * Empty view model bound to the root navigation page.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace Ace.ViewModel
{
    public class MainViewModel : BindableBase
    {
		public MainViewModel()
		{
		}
	}
}
