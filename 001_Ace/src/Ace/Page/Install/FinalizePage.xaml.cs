/*
 * Finalize step page whose constructor only loads its XAML layout. ReplaceFinalizePage derives
 * from this class.
 */
using Ace.Common;
using Prism.Navigation;
using Ace.Payload;
using Ace.Payload.Install;
using Prism.Services;
using Nito.AsyncEx;
using Ace.ViewModel;
using Xamarin.Forms;
using Ace.Ble;
using Ace.Extensions;
using Ace.Common.Logging;

namespace Ace.Page.Install
{
    public partial class FinalizePage : AceContentPage
	{
		public FinalizePage ()
		{
			InitializeComponent ();
		}
	}
}
