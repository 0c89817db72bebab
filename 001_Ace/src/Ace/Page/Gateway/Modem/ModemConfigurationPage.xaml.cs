/*
 * Code-behind for a page that closes the top modal page when a gateway is selected or a close
 * event arrives.
 */
using Ace.Common.Events;
using Ace.Payload.Gateway;
using Prism.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Page.Gateway.Modem
{
    public partial class ModemConfigurationPage : ContentPage
    {
        private readonly IEventAggregator _eventAggregator;
        public ModemConfigurationPage(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            _eventAggregator = eventAggregator;
            // The subscriptions are made in the constructor, so every constructed page listens to
            // both events.
            _eventAggregator.GetEvent<GatewaySelectedEvent>().Subscribe(GatewaySelected);
            _eventAggregator.GetEvent<CMCloseEvent>().Subscribe(CloseConfigureModem);
        }

        private void GatewaySelected(GatewaySelectionPayload payload)
        {
            PopModal();
        }

        private void CloseConfigureModem()
        {
            PopModal();
        }

        /// <summary>
        /// Pops only when a modal is open, so a later event with an empty modal stack does nothing.
        /// The pop is not awaited.
        /// </summary>
        private void PopModal()
        {
            if (Navigation.ModalStack.Count > 0)
            {
                Navigation.PopModalAsync();
            }
        }
    }
}
