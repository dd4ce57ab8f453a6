/*
 * Keeps one SignalR hub connection to Config.ApiUrl + "/hubs/chat" and authenticates it with the
 * token held in SecureStorage under "oauth_token". Incoming "ReceiveMessage" calls are passed on
 * through OnReceivedMessage. When the connection closes, OnConnectionClosed is raised and
 * reconnect attempts repeat until one succeeds. The IsConnected flag is shared by ConnectAsync,
 * DisconnectAsync and SendMessageAsync, and they depend on it being accurate.
 */
using System;
using System.Threading.Tasks;
using TordaNex.Events;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Essentials;

namespace TordaNex.Services
{
    public class ChatService : IChatService
    {
        HubConnection hubConnection;
        public event EventHandler<MessageEventArgs> OnReceivedMessage;
        public event EventHandler<MessageEventArgs> OnConnectionClosed;
        public event EventHandler<MessageEventArgs> OnReceivedPaiementNotification;
        public bool IsConnected { get; set; }

        public async Task<string> _myAccessToken()
        {
            return await SecureStorage.GetAsync("oauth_token");
        }
        Random random = new Random();
        public ChatService()
        {
            // Building
            hubConnection = new HubConnectionBuilder()
            .WithUrl(Config.ApiUrl + "/hubs/chat", options => {
                // The provider runs on every start attempt, so a token saved after login is used
                // on the next connect.
                options.AccessTokenProvider = async () => await _myAccessToken();
            })
            .Build();

            // Reconnect after a random delay when the connection closes, until it is back.
            hubConnection.Closed += async (error) =>
            {
                OnConnectionClosed?.Invoke(this, new MessageEventArgs("Connection closed..."));
                IsConnected = false;

                while (!IsConnected)
                {
                    // Next(0, 5) yields 0 to 4, so the wait is 0, 1000, 2000, 3000 or 4000 ms
                    // before each attempt.
                    await Task.Delay(random.Next(0, 5) * 1000);

                    try
                    {
                        // ConnectAsync catches its own start failures and leaves IsConnected
                        // false, so the loop keeps going until a start completes.
                        await ConnectAsync();
                    }
                    catch (Exception ex)
                    {
                    }
                }

            };

            // The user argument is dropped, and subscribers get only the message text.
            hubConnection.On<string, string>("ReceiveMessage", (user, message) =>
            {
                // We make an event cause we could eventually
                // use the event in more than one way.
                OnReceivedMessage?.Invoke(this, new MessageEventArgs(message));

            });

        }

        public async Task ConnectAsync()
        {
            // A second call while connected returns without starting again.
            if (IsConnected)
            {
                return;
            }

            try
            {
                await hubConnection.StartAsync();
                // This is set only after StartAsync completes, so a failed start leaves the flag
                // false.
                IsConnected = true;
            }
            catch (Exception ex)
            {
            }
        }

        public async Task DisconnectAsync()
        {
            if (!IsConnected)
            {
                return;
            }

            await hubConnection.StopAsync();
            IsConnected = false;
        }

        public async Task SendMessageAsync(string user, string message)
        {
            if (!IsConnected)
            {
                // Callers must await ConnectAsync first, because there is no implicit connect
                // here.
                throw new InvalidOperationException("Not connected");
            }

            await hubConnection.InvokeAsync("SendMessage", user, message);
        }
    }
}
