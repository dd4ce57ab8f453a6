/*
 * Client-side gateway to the REST API at Config.ApiUrl, sharing one HttpClient, one
 * JsonSerializer, the MonkeyCache Barrel and SecureStorage across every call. GetTypeAbonnements,
 * GetPharmacieGarde and RefreshToken return cached data when offline or while the cache entry is
 * unexpired; otherwise they fetch, deserialize the response stream, and refresh the cache. Login,
 * Register and RefreshToken save the returned token under "oauth_token", and authenticated calls
 * read it back into the client's default Authorization header before sending. The service also
 * bridges the chat hub: received messages are republished as a BadgeEvent through the Prism event
 * aggregator, and connectivity changes connect or disconnect the hub. Caught exceptions go to
 * HandleErrors, which picks a toast from the exception text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Linq;
using TordaNex.Models;
using TordaNex.Events;
using TordaNex.Helpers;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Acr.UserDialogs;
using Prism.Events;
using Prism.Navigation;
using MonkeyCache.SQLite;

namespace TordaNex.Services
{
    public class EvmetiaRestService : IEvmetiaRestService
    {
        #region service fields
        /// <summary>
        /// One client serves all requests, so an Authorization header set by one method stays on
        /// later requests, including those that never set it.
        /// </summary>
        HttpClient client;
        /// <summary>
        /// Most calls show a loading overlay before their try block and hide it in finally, so it
        /// is cleared on both success and failure.
        /// </summary>
        public IUserDialogs dlg { get; set; }
        INavigationService nav { get; set; }
        IEventAggregator eA { get; set; }
        protected IChatService _chat;
        /// <summary>
        /// Deserializes straight from the response stream through a JsonTextReader, without first
        /// reading the body into a string.
        /// </summary>
        JsonSerializer _serializer;
        private readonly string loadinMessage = "Loading";

        /// <summary>
        /// An event callback to notify the view model layer that
        /// we have received a new message.
        /// </summary>
        EventHandler<MessageEventArgs> ReceivedMessageHandler;

        /// <summary>
        /// An event callback to notify the view model layer that
        /// our connection has closed.
        /// </summary>
        EventHandler<MessageEventArgs> ConnectionClosedHandler;
        #endregion
        /// <summary>
        /// Subscribes to the chat service's events and to the static
        /// Connectivity.ConnectivityChanged event when the service is created.
        /// </summary>
        public EvmetiaRestService(INavigationService navigationService, IEventAggregator eventAggregator, IChatService chat, IUserDialogs userDialogs)
        {
            // Creating HttpClient
            client = new HttpClient();

            // Setting up  properties
            nav = navigationService;
            dlg = userDialogs;
            eA = eventAggregator;

            // _serializer
            _serializer = new JsonSerializer();

            // Preparing to communicate with chat
            _chat = chat;

            // register this connection to events notifications
            ReceivedMessageHandler = (sender, args) =>
            {
                // Here We could check the content of the message and find out 
                // if this notification is for us.
                eA.GetEvent<BadgeEvent>().Publish(args.Message);
            };
            // Each received message text becomes the payload of a BadgeEvent published to any
            // aggregator subscribers.
            _chat.OnReceivedMessage += ReceivedMessageHandler;

            ConnectionClosedHandler = (sender, args) =>
            {
            };
            _chat.OnConnectionClosed += ConnectionClosedHandler;

            // Check connectivity
            Connectivity.ConnectivityChanged += OnConnectivityChanged;

        }

        // this will check connectivity and try to connect/disconnect from the hub
        private async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // The handler is async void, so nothing awaits it; catching here keeps hub exceptions
            // from escaping into the event raiser.
            try
            {
                // reconnects the hub
                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    // Only NetworkAccess.Internet reconnects. Every other value falls through to
                    // DisconnectAsync, which itself does nothing when already disconnected.
                    await _chat.ConnectAsync();
                    return;
                }
                // disconnect from the hub
                await _chat.DisconnectAsync();
            }
            catch (Exception ex)
            {
            }
        }

        public async Task<List<TypeAbonnementDto>> GetTypeAbonnements()
        {
            // Format has no placeholder to fill here, so the URI is just ApiUrl plus the path. The
            // cache key is the URI's path part.
            Uri uri = new Uri(string.Format(Config.ApiUrl + "/api/TypeAbonnements", string.Empty));
            // [Offline] if there is no internet connection, return last queried value
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return Barrel.Current.Get<List<TypeAbonnementDto>>(uri.AbsolutePath);

            // If unexpired cache exists, use cache
            if (!Barrel.Current.IsExpired(uri.AbsolutePath))
            {
                // While the 30-day entry written below has not expired, the network is skipped
                // entirely.
                return Barrel.Current.Get<List<TypeAbonnementDto>>(uri.AbsolutePath);
            }

            HttpResponseMessage response = null;
            // The list is preloaded from cache so that a non-success status or an exception still
            // returns the last stored list.
            List<TypeAbonnementDto> data = Barrel.Current.Get<List<TypeAbonnementDto>>(uri.AbsolutePath);

            try
            {
                // No Authorization header is set here, so whatever header a previous call left on
                // the shared client is sent.
                response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var stream = await response.Content.ReadAsStreamAsync();
                    using (StreamReader streamReader = new StreamReader(stream))
                    using (JsonTextReader jsonReader = new JsonTextReader(streamReader))
                    {
                        // The cache is overwritten only after a successful deserialize.
                        data = _serializer.Deserialize<List<TypeAbonnementDto>>(jsonReader);
                        // Setting cache
                        Barrel.Current.Add(uri.AbsolutePath, data, TimeSpan.FromDays(30));
                    }
                }
            }
            catch (Exception ex)
            {
                HandleErrors(ex);
            }
            return data;
        }

        public async Task<List<RequestLocationDto>> GetOrdonnances()
        {
            // This method has no offline or expiry check, so it always attempts the network first.
            Uri uri = new Uri(string.Format(Config.ApiUrl + "/api/RequestLocations", string.Empty));
            HttpResponseMessage response = null;
            // The fallback is read under the URI's path, while the write below uses the literal
            // "/api/RequestLocations". The two keys coincide when Config.ApiUrl carries no path of
            // its own.
            List<RequestLocationDto> data = Barrel.Current.Get<List<RequestLocationDto>>(uri.AbsolutePath);
            try
            {
                // It includes Bearer Token into HttpHeader
                string token = await SecureStorage.GetAsync("oauth_token");
                // This sets the header on the shared client, where it stays for later requests.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
               

                response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var stream = await response.Content.ReadAsStreamAsync();
                    using (StreamReader streamReader = new StreamReader(stream))
                    using (JsonTextReader jsonReader = new JsonTextReader(streamReader))
                    {
                        // The cached list expires after one day.
                        data = _serializer.Deserialize<List<RequestLocationDto>>(jsonReader);
                        // Setting cache
                        Barrel.Current.Add("/api/RequestLocations", data, TimeSpan.FromDays(1));
                    }
                }
            }
            catch (Exception ex)
            {
                HandleErrors(ex);
            }
            return data;
        }
        public async Task ConnectToHub()
        {
            // ConnectAsync returns immediately if the hub is already connected, so repeated calls
            // are harmless.
            await _chat.ConnectAsync();
        }

        public async Task<User> Login(LoginDto item)
        {
            Uri uri = new Uri(string.Format(Config.ApiUrl + "/api/Account/token", string.Empty));
            // The overlay is shown before the try block, so the finally always pairs it with
            // HideLoading.
            dlg.ShowLoading(loadinMessage);
            HttpResponseMessage response = null;
            User currentUser = null;
            try
            {
                // The username is stored before the request is sent, so it is kept even when the
                // login fails.
                await SecureStorage.SetAsync("username", item.Username);
                // Any exception from the location lookup aborts the login and reaches
                // HandleErrors, whose "Essentials.Geolocation" branch asks the user to enable GPS.
                await Utils.getLocation();
                var json = JsonConvert.SerializeObject(item);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    var stream = await response.Content.ReadAsStreamAsync();
                    using (StreamReader reader = new StreamReader(stream))
                    using (JsonTextReader jsonreader = new JsonTextReader(reader))
                    {
                        currentUser = _serializer.Deserialize<User>(jsonreader);
                        // The token saved here is what the authenticated calls and the hub's token
                        // provider read later. The "CurrentUser" entry is what RefreshToken serves
                        // while unexpired.
                        await SecureStorage.SetAsync("oauth_token", currentUser.token);
                        // Setting cache
                        Barrel.Current.Add("CurrentUser", currentUser, TimeSpan.FromDays(30));
                    }
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    // A 404 is reported as wrong credentials. Every other non-success status gets
                    // the generic no-connection message. In both cases currentUser stays null.
                    await dlg.AlertAsync("Utilisateur ou mot de passe incorect!", "Login Error", "Okay");
                }
                else
                {
                    await dlg.AlertAsync("Pas de connexion ou serveur inaccessible", "Login Error", "Okay");
                }
            }
            catch (Exception ex)
            {
                HandleErrors(ex);
            }
            finally
            {
                dlg.HideLoading();
            }
            // Null means the login failed; a User means the token has been stored.
            return currentUser;
        }

        public async Task<User> RefreshToken()
        {
            Uri uri = new Uri(string.Format(Config.ApiUrl + "/api/Account/refreshtoken", string.Empty));
            // [Offline] if there is no internet connection, return last queried value
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return Barrel.Current.Get<User>("CurrentUser");

            // For example, a login on day 0 and a refresh on day 10 returns the cached user
            // without contacting the server, because the entry lasts 30 days.
            if (!Barrel.Current.IsExpired("CurrentUser"))
            {
                return Barrel.Current.Get<User>("CurrentUser");
            }

            dlg.ShowLoading(loadinMessage);
            HttpResponseMessage response = null;
            User currentUser = null;
            try
            {
                await Utils.getLocation();
                // The body is empty JSON content; the caller is identified only by the bearer
                // token set below.
                var content = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                // It includes Bearer Token into HttpHeader
                string token = await SecureStorage.GetAsync("oauth_token");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                response = await client.PostAsync(uri, content);

                // A non-success status returns null with no alert, unlike Login.
                if (response.IsSuccessStatusCode)
                {
                    var stream = await response.Content.ReadAsStreamAsync();
                    using (StreamReader reader = new StreamReader(stream))
                    using (JsonTextReader jsonreader = new JsonTextReader(reader))
                    {
                        // A successful refresh rotates the stored token and restarts the 30-day
                        // cache window.
                        currentUser = _serializer.Deserialize<User>(jsonreader);
                        await SecureStorage.SetAsync("oauth_token", currentUser.token);
                        // Setting cache
                        Barrel.Current.Add("CurrentUser", currentUser, TimeSpan.FromDays(30));
                    }
                }

            }
            catch (Exception ex)
            {
                HandleErrors(ex);
            }
            finally
            {
                dlg.HideLoading();
            }
            return currentUser;
        }

        /// <summary>
        /// Matches substrings of e.ToString(), which includes inner exceptions and the stack trace.
        /// The checks run in order, and each match overwrites the previous message, so Geolocation
        /// beats timeout and timeout beats socket errors. For example, a SocketException whose text
        /// contains "Connection time out" shows the timeout message. Exceptions that match none of
        /// the checks show nothing.
        /// </summary>
        void HandleErrors(Exception e)
        {
            string exceptionmessage = null;
            string msg = e.ToString();
            #region Error Management
            if (msg.Contains("connect failed") ||
               msg.Contains("NoRouteToHostException") ||
               msg.Contains("SocketException"))
            {
                exceptionmessage = "Vérifiez votre connection internet";
            }
            if (msg.Contains("Connection time out"))
            {
                exceptionmessage = "Délai de connexion expiré. Vérifiez votre connection internet!";
            }
            if (msg.Contains("Essentials.Geolocation"))
            {
                exceptionmessage = "Veuillez activer le GPS (la localisation)\npour que l'application puisse trouver les pharmacies les plus proches!";
            }
            #endregion
            if (!string.IsNullOrEmpty(exceptionmessage))
            {
                // The toast stays for three seconds; no dialog blocks the caller.
                dlg.Toast(exceptionmessage, TimeSpan.FromSeconds(3));
            }
        }

        public async Task<List<Pharmacie>> GetPharmacieGarde(string ville)
        {
            // The city is inserted into the path, so each city gets its own cache key and its own
            // one-day entry.
            Uri uri = new Uri(string.Format(Config.ApiUrl + "/api/PharmacieGardes/{0}", ville));
            // [Offline] if there is no internet connection, return last queried value
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return Barrel.Current.Get<List<Pharmacie>>(uri.AbsolutePath);

            // If unexpired cache exists, use cache
            if (!Barrel.Current.IsExpired(uri.AbsolutePath))
            {
                return Barrel.Current.Get<List<Pharmacie>>(uri.AbsolutePath);
            }

            // The overlay is shown only after the cache checks, so cached returns never display
            // it.
            dlg.ShowLoading(loadinMessage);
            HttpResponseMessage response = null;
            // The stale cached list is preloaded as a fallback, as in GetTypeAbonnements.
            List<Pharmacie> data = Barrel.Current.Get<List<Pharmacie>>(uri.AbsolutePath);

            try
            {
                response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var stream = await response.Content.ReadAsStreamAsync();
                    using (StreamReader streamReader = new StreamReader(stream))
                    using (JsonTextReader jsonReader = new JsonTextReader(streamReader))
                    {
                        data = _serializer.Deserialize<List<Pharmacie>>(jsonReader);
                        // Setting cache
                        Barrel.Current.Add(uri.AbsolutePath, data, TimeSpan.FromDays(1));
                    }
                }
            }
            catch (Exception ex)
            {
                HandleErrors(ex);
            }
            finally
            {
                dlg.HideLoading();
            }
            return data;
        }
        /// <summary>
        /// Returns true only for a success status. A 404 adds a toast; other failure statuses
        /// return false silently.
        /// </summary>
        public async Task<bool> PostResponse(ResponseLocationDto ord)
        {
            Uri uri = new Uri(string.Format(Config.ApiUrl + "/api/ResponseLocations", string.Empty));
            dlg.ShowLoading(loadinMessage);
            HttpResponseMessage response = null;
            bool result = false;
            try
            {
                var json = JsonConvert.SerializeObject(ord);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                // It includes Bearer Token into HttpHeader
                string token = await SecureStorage.GetAsync("oauth_token");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // The token is read and set before the POST on each call, so a token refreshed
                // elsewhere is picked up.
                response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    result = true;
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        dlg.Toast("Erreur lors de l'enregistrement de la réponse!", TimeSpan.FromSeconds(3));
                    }
                }
            }
            catch (Exception ex)
            {
                HandleErrors(ex);
            }
            finally
            {
                dlg.HideLoading();
            }
            return result;

        }

        /// <summary>
        /// Follows the same flow as Login: store the username, look up the location, POST, then
        /// save the token and cache the user.
        /// </summary>
        public async Task<User> Register(RegisterModelDto item)
        {
            Uri uri = new Uri(string.Format(Config.ApiUrl + "/api/Account/register", string.Empty));
            dlg.ShowLoading(loadinMessage);
            HttpResponseMessage response = null;
            User currentUser = null;
            try
            {
                await SecureStorage.SetAsync("username", item.Username);
                await Utils.getLocation();
                var json = JsonConvert.SerializeObject(item);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    var stream = await response.Content.ReadAsStreamAsync();
                    using (StreamReader reader = new StreamReader(stream))
                    using (JsonTextReader jsonreader = new JsonTextReader(reader))
                    {
                        currentUser = _serializer.Deserialize<User>(jsonreader);
                        await SecureStorage.SetAsync("oauth_token", currentUser.token);
                        // Setting cache
                        Barrel.Current.Add("CurrentUser", currentUser, TimeSpan.FromDays(30));
                    }
                }
                else
                {
                    // A 404 here means the login is already taken and a 400 means required fields
                    // are missing. Other statuses show nothing. currentUser stays null in every
                    // failure case.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        dlg.Toast("Ce login est déjà pris. Veuillez en trouver un autre SVP!", TimeSpan.FromSeconds(3));
                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        dlg.Toast("Veuillez saisir tous les champs obligatoires", TimeSpan.FromSeconds(3));
                    }
                }
            }
            catch (Exception ex)
            {
                HandleErrors(ex);
            }
            finally
            {
                dlg.HideLoading();
            }
            // Null means registration failed; a User means the token and "CurrentUser" cache are
            // set.
            return currentUser;
        }

        /// <summary>
        /// Mirrors PostResponse: true on success, a toast on 404, and false otherwise.
        /// </summary>
        public async Task<bool> PostAbonnement(AbonnementDto item)
        {
            Uri uri = new Uri(string.Format(Config.ApiUrl + "/api/Abonnements", string.Empty));
            dlg.ShowLoading(loadinMessage);
            HttpResponseMessage response = null;
            bool result = false;
            try
            {
                var json = JsonConvert.SerializeObject(item);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                // It includes Bearer Token into HttpHeader
                string token = await SecureStorage.GetAsync("oauth_token");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    result = true;
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        dlg.Toast("Erreur lors de l'enregistrement du paiement!", TimeSpan.FromSeconds(3));
                    }
                }
            }
            catch (Exception ex)
            {
                HandleErrors(ex);
            }
            finally
            {
                dlg.HideLoading();
            }
            return result;
        }
        public async Task<bool> ExtendFindOrdonnance(long id)
        {
            // Same URI as MarkOrdonnanceAsRead, which uses PUT. This method uses POST with an
            // empty body.
            Uri uri = new Uri(string.Format(Config.ApiUrl + "/api/Ordonnances/{0}", id));

            dlg.ShowLoading(loadinMessage);
            bool result = false;
            try
            {
                var content = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                // It includes Bearer Token into HttpHeader
                string token = await SecureStorage.GetAsync("oauth_token");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);


                // The response is checked only for success. Failure statuses return false with no
                // message.
                var response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    result = true;
                }

            }
            catch (Exception ex)
            {
                HandleErrors(ex);
            }
            finally
            {
                dlg.HideLoading();
            }
            return result;
        }
        public async Task<bool> MarkOrdonnanceAsRead(long id)
        {
            // This call shows no loading overlay, unlike ExtendFindOrdonnance, so it runs without
            // blocking the UI.
            Uri uri = new Uri(string.Format(Config.ApiUrl + "/api/Ordonnances/{0}", id));

            bool result = false;
            try
            {
                var content = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                // It includes Bearer Token into HttpHeader
                string token = await SecureStorage.GetAsync("oauth_token");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);


                // PUT with an empty body; the target is identified only by the id in the path.
                var response = await client.PutAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    result = true;
                }

            }
            catch (Exception ex)
            {
                HandleErrors(ex);
            }
            // False covers both failure statuses and caught exceptions.
            return result;
        }
    }
}
