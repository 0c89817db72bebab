/*
 * Replace-flow batteries page; its constructor only loads the XAML layout.
 */
using Ace.Common;
using Ace.Payload.Battery;
using Xamarin.Forms;

namespace Ace.Page.Replace
{
	public partial class ReplaceBatteriesPage : AceContentPage
	{
		public ReplaceBatteriesPage ()
		{
			InitializeComponent ();
		}
	}
}
