/*
 * Gateway scanning page built on ScanPage; it only sets the title "Scan Gateway".
 */
using Ace.Common;
using Ace.Page.Common;
using Ace.Payload.Gateway;
using Prism.Events;
using Prism.Unity;
using Xamarin.Forms;

namespace Ace.Page.Gateway
{
    public class GatewayScanPage : ScanPage
    {
        public GatewayScanPage() : base()
        {
            Title = "Scan Gateway";
        }
    }
}
