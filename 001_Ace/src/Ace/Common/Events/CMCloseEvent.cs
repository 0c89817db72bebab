/*
 * Prism pub-sub event with no payload; subscribers learn only that it was published.
 */
using Prism.Events;

namespace Ace.Common.Events
{
    public class CMCloseEvent : PubSubEvent
    {
    }
}
