/*
 * Plain content page; its constructor only loads the XAML-declared layout.
 */
using Xamarin.Forms;

namespace Ace.Page.Common
{
	public partial class ImageViewerPage : ContentPage
	{
		public ImageViewerPage ()
		{
			InitializeComponent ();
		}
	}
}
