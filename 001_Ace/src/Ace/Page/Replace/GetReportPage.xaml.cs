/*
 * Code-behind whose constructor only runs InitializeComponent on its XAML.
 */
using Ace.Common;
using Xamarin.Forms;

namespace Ace.Page.Replace
{
	public partial class GetReportPage : AceContentPage
	{
		public GetReportPage ()
		{
			InitializeComponent ();
		}
	}
}
