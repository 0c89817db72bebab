/*
 * Payload-less event that App publishes when the app goes to sleep.
 */
using Prism.Events;

namespace Ace
{
    public class OnApplicationPausedEvent: PubSubEvent
    {
    }
}
