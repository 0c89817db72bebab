/*
 * Content page whose constructor only loads the XAML-declared layout.
 */
using Ace.Common;
using Prism.Navigation;
using Xamarin.Forms;

namespace Ace.Page.Common
{
	public partial class InfoPage : ContentPage
	{
		public InfoPage ()
		{
			InitializeComponent ();
		}

		private void Done ()
		{
		}
	}
}
