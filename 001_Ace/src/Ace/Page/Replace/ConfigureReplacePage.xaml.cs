/*
 * Replace-flow configuration page whose constructor only loads its XAML layout.
 */
using Ace.Common;
using Ace.Payload.Install;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Page.Replace
{
	public partial class ConfigureReplacePage : AceContentPage
	{
		public ConfigureReplacePage ()
		{
			InitializeComponent ();
		}
	}
}
