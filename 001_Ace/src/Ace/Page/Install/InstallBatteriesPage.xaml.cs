/*
 * Code-behind for the battery installation page; it only loads its XAML.
 */
using Ace.Common;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Page.Install
{
    public partial class InstallBatteriesPage : AceContentPage
    {
        public InstallBatteriesPage()
        {
            InitializeComponent();
        }
    }
}
