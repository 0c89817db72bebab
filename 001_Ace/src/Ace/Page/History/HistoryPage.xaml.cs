/*
 * Code-behind that just loads the history page's XAML on construction.
 */
using Ace.Common;
using Xamarin.Forms;

namespace Ace.Page.History
{
    public partial class HistoryPage : AceContentPage
    {
        public HistoryPage()
        {
            InitializeComponent();
        }
    }
}
