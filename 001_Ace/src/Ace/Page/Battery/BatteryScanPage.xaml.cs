/*
 * Battery scanning page that uses the shared ScanPage unchanged.
 */
using Ace.Common;
using Ace.Page.Common;
using Ace.Payload.Battery;
using Prism.Events;
using Prism.Unity;
using Xamarin.Forms;

namespace Ace.Page.Battery
{
    public class BatteryScanPage : Common.ScanPage
    {
        public BatteryScanPage() : base()
        {
        }
    }
}
