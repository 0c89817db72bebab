/*
 * Payload-less event that App publishes when the app resumes.
 */
using Prism.Events;

namespace Ace
{
    public class OnApplicationResumedEvent: PubSubEvent
    {
    }
}
