/*
 * Payload-less event that App publishes once OnStart has initialized media.
 */
using Prism.Events;

namespace Ace
{
    public class ApplicationStartedEvent: PubSubEvent
    {
    }
}
