/*
 * Code-behind for the battery configuration page; it only loads its XAML layout.
 */
using Ace.Common;
using Ace.Common.ValueConverter;
using Ace.Page.Start;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Page.Battery
{
    public partial class BatteryConfigurationPage : AceContentPage
    {
        public BatteryConfigurationPage()
        {
            InitializeComponent();
        }
    }
}
