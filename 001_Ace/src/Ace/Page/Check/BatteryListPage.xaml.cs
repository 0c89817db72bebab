/*
 * Shared-namespace battery list page; its constructor only loads the XAML layout.
 */
using Ace.Common;
using Ace.Payload.Check;
using Prism.Navigation;
using Xamarin.Forms;

namespace Ace.Page.Check
{
    public partial class BatteryListPage : AceContentPage
    {
	    public BatteryListPage ()
	    {
		    InitializeComponent ();
	    }
    }
}
