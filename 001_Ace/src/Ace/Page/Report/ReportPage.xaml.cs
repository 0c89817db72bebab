/*
 * Builds the report page from its XAML and does nothing else.
 */
using Ace.Common;
using Xamarin.Forms;

namespace Ace.Page.Report
{
	public partial class ReportPage : AceContentPage
	{
		public ReportPage ()
		{
			InitializeComponent ();
		}
	}
}
