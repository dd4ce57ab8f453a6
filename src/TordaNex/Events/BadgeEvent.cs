using Prism.Events;

namespace TordaNex.Events
{
    // A new request's message from the hub, or "DECREMENTER" once a request is answered.
    public class BadgeEvent : PubSubEvent<string>
    {
    }
}
