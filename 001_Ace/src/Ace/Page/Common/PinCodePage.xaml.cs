/*
 * Code-behind that only builds the page from its XAML.
 */
using Ace.Common;
using Xamarin.Forms;

namespace Ace.Page.Common
{
	public partial class PinCodePage : AceContentPage
	{
		public PinCodePage ()
		{
			InitializeComponent ();
		}
	}
}
