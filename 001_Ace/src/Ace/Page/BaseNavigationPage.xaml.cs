/*
 * Navigation page whose constructor only loads its XAML-defined layout.
 */
using Ace.Common;
using Xamarin.Forms;

namespace Ace.Page
{
    public partial class BaseNavigationPage : NavigationPage
    {
	    public BaseNavigationPage ()
	    {
		    InitializeComponent ();
	    }
    }
}
