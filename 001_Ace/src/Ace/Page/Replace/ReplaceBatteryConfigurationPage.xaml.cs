/*
 * Replace-flow battery configuration page that only loads its XAML layout.
 */
using Ace.Common;
using Xamarin.Forms;

namespace Ace.Page.Replace
{
	public partial class ReplaceBatteryConfigurationPage : AceContentPage
	{
		public ReplaceBatteryConfigurationPage ()
		{
			InitializeComponent ();
		}
	}
}
