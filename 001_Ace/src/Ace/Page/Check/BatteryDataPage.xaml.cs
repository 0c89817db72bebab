/*
 * Content page whose code-behind only loads the layout declared in XAML.
 */
using Ace.Common;
using Ace.Payload.Check;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Ace.Page.Check
{
    public partial class BatteryDataPage : AceContentPage
	{

		public BatteryDataPage ()
		{
			InitializeComponent ();
		}
	}
}
