/*
 * Android-namespace variant of the battery list page; it only loads its XAML.
 */
using Ace.Common;
using Ace.Payload.Check;
using Xamarin.Forms;

namespace Ace.Page.Check.Android
{
	public partial class BatteryListPage : AceContentPage
	{
		public BatteryListPage ()
		{
			InitializeComponent ();
		}
	}
}
