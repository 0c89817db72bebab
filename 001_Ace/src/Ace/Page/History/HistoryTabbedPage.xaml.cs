/*
 * Tabbed history container whose code only loads its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Page.History
{
    public partial class HistoryTabbedPage : TabbedPage
    {
        public HistoryTabbedPage()
        {
            InitializeComponent();
        }
    }
}
