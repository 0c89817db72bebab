/*
 * Install-flow gateway configuration page whose constructor only loads the XAML-declared layout.
 */
using Ace.Common;
using Ace.Common.Logging;
using Ace.Payload.Install;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Ace.Page.Install
{
	public partial class InstallConfigureGatewayPage : AceContentPage
	{
		public InstallConfigureGatewayPage ()
		{
			InitializeComponent ();
		}
	}
}
