/*
 * Code-behind for the ventilation tubes page; it only loads its XAML.
 */
using Ace.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Page.Install
{
    public partial class VentilationTubesPage : AceContentPage
    {
        public VentilationTubesPage()
        {
            InitializeComponent();
        }
    }
}
