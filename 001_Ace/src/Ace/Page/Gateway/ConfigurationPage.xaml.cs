/*
 * Code-behind for the gateway configuration page; it only loads its XAML.
 */
using Ace.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Page.Gateway
{
    public partial class ConfigurationPage : AceContentPage
    {
        public ConfigurationPage()
        {
            InitializeComponent();
        }
    }
}
