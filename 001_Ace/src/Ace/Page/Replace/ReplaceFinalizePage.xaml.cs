/*
 * Subclass of FinalizePage that adds nothing. Its empty constructor still runs the base
 * constructor, which loads FinalizePage's XAML layout.
 */
using Ace.Ble;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Page.Install;
using Ace.Payload;
using Ace.Payload.Install;
using Ace.ViewModel;
using Nito.AsyncEx;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Ace.Page.Replace
{
	public class ReplaceFinalizePage : FinalizePage
	{
		public ReplaceFinalizePage ()
		{
		}
	}
}
