/*
 * Code-behind for the battery error page; it only loads its XAML layout.
 */
using Ace.Common;
using Ace.Page.Start;
using Ace.Payload.Battery;
using Prism.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Page.Battery
{
    public partial class BatteryErrorPage : AceContentPage
    {
        public BatteryErrorPage()
        {
            InitializeComponent();
        }
    }
}
