/*
 * Code-behind for the gateway selection page; it only loads its XAML layout.
 */
using Ace.Common;
using Ace.Common.Events;
using Ace.Payload.Gateway;
using Prism.Unity;
using Xamarin.Forms;

namespace Ace.Page.Gateway
{
    public partial class GatewaySelectPage : AceContentPage
    {
        public GatewaySelectPage()
        {
            InitializeComponent();
        }
    }
}
