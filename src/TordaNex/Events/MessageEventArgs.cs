/*
 * Carries one message text with an event; only the constructor sets it.
 */
using System;

namespace TordaNex.Events
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public MessageEventArgs(string message)
        {
            Message = message;
        }
    }
}
