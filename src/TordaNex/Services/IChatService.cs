/*
 * A live message connection you can open and close, with events for each incoming message and for
 * a closed connection.
 */
using System;
using System.Threading.Tasks;
using TordaNex.Events;

namespace TordaNex.Services
{
    public interface IChatService
    {
        event EventHandler<MessageEventArgs> OnReceivedMessage;
        event EventHandler<MessageEventArgs> OnConnectionClosed;

        Task ConnectAsync();
        Task DisconnectAsync();
    }
}
