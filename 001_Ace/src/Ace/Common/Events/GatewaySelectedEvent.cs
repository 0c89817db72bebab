/*
 * Prism pub-sub event that delivers a GatewaySelectionPayload to its subscribers.
 */
using Ace.Payload.Gateway;
using Prism.Events;

namespace Ace.Common.Events
{
    public class GatewaySelectedEvent : PubSubEvent<GatewaySelectionPayload>
    {
    }
}
