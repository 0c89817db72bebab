/*
 * Code-behind for the modem status page; it only loads its XAML.
 */
using Ace.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Page.Gateway.Modem
{
    public partial class ModemStatusPage : AceContentPage
    {
        public ModemStatusPage()
        {
            InitializeComponent();
        }
    }
}
