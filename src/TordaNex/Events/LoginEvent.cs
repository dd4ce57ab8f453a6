/*
 * Prism event that hands a User to each subscriber, such as ProfilePageViewModel.
 */
using Prism.Events;
using TordaNex.Models;

namespace TordaNex.Events
{
    public class LoginEvent : PubSubEvent<User>
    {
    }
}
