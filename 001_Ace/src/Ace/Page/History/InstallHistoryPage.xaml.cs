/*
 * History page showing install entries; it only sets the title.
 */
using Ace.Common;
using Ace.Page.Common;
using Ace.Payload.Common;
using Prism.Unity;
using Xamarin.Forms;

namespace Ace.Page.History
{
    public class InstallHistoryPage : HistoryPage
    {
        public InstallHistoryPage()
        {
            Title = "Install";
        }
    }
}
