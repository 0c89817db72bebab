/*
 * Install-flow power domain setup page; its constructor only loads the XAML layout.
 */
using Ace.Ble;
using Ace.Common;
using Ace.Payload.Install;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Page.Install
{
	public partial class PowerDomainsSetupPage : AceContentPage
	{
		public PowerDomainsSetupPage ()
		{
			InitializeComponent ();
		}
	}
}
