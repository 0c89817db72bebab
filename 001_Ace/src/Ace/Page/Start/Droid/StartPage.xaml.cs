/*
 * Android start page with the same code as the shared one: it loads its XAML and labels the back
 * button "BACK" on pages pushed above it.
 */
using Ace.Page.Common;
using Ace.Common;
using Ace.Payload.Common;
using Prism.Unity;
using Xamarin.Forms;

namespace Ace.Page.Start.Droid
{
    public partial class StartPage : AceContentPage
    {
        public StartPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "BACK");
        }
    }
}
