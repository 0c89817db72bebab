/*
 * Builds the scan page from XAML; FindBatteryScanPage inherits this setup.
 */
using Ace.Common;
using Xamarin.Forms;

namespace Ace.Page.Common
{
	public partial class ScanPage : AceContentPage
	{
		public ScanPage ()
		{
			InitializeComponent ();
		}
	}
}
