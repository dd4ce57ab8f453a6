/*
 * Bootstraps the Prism app by registering pages and services in the container, setting the cache
 * id and subscribing to local-notification taps. It then sends the user to the main tabs or to the
 * login page. The choice depends on whether both a token and a user name are in secure storage,
 * and a notification tap that carries data reruns the same choice.
 */
using Acr.UserDialogs;
using TordaNex.Services;
using TordaNex.ViewModels;
using TordaNex.Views;
using MonkeyCache.SQLite;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Navigation;
using System;
using System.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TordaNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        public App() : this(null) { }

        public App(IPlatformInitializer initializer) : base(initializer) { }

        public static App Current => Application.Current as App;

        /// <summary>
        /// A leading slash makes the main-tabs route absolute, which resets the navigation stack; a
        /// missing value or any secure-storage exception falls back to the login route.
        /// </summary>
        async System.Threading.Tasks.Task navigateToMainPage()
        {
            try
            {
                string token = await SecureStorage.GetAsync("oauth_token");
                string userName = await SecureStorage.GetAsync("username");

                if (token != null && userName != null)
                {
                    await NavigationService.NavigateAsync("/NavigationPage/MainTabbedPage");
                }
                else
                {
                    await NavigationService.NavigateAsync("NavigationPage/LoginPage");
                }
            }
            catch (Exception)
            {
                await NavigationService.NavigateAsync("NavigationPage/LoginPage");
            }
        }

        /// <summary>
        /// async void means the caller cannot await this; exceptions thrown outside
        /// navigateToMainPage's own try reach no handler here.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            // MonkeyCache uses this id to name the storage its Barrel writes to, so it must be set
            // before any cache access.
            Barrel.ApplicationId = "TordaNex";

            // The message name is the event type's full name; every published tap calls
            // LoadPageFromNotification.
            MessagingCenter.Instance.Subscribe<Plugin.LocalNotification.LocalNotificationTappedEvent>(this, typeof(Plugin.LocalNotification.LocalNotificationTappedEvent).FullName, LoadPageFromNotification);
            await navigateToMainPage();
        }

        async void LoadPageFromNotification(Plugin.LocalNotification.LocalNotificationTappedEvent e)
        {
            // Only the emptiness of Data matters: its content is never read, and any non-blank
            // value just reruns the start routing.
            if (string.IsNullOrWhiteSpace(e.Data))
            {
                return;
            }

            await navigateToMainPage();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<LoginPage>();
            containerRegistry.RegisterForNavigation<MainTabbedPage>();
            containerRegistry.RegisterForNavigation<LastRequestDetailPage>();
            containerRegistry.RegisterForNavigation<ImageViewerPage>();
            containerRegistry.RegisterForNavigation<PharmacieDetailPage>();

            // Registering one instance under both the interface and the concrete type means both
            // resolve to the same ChatService object.
            var chat = new ChatService();
            containerRegistry.RegisterInstance<IChatService>(chat);
            containerRegistry.RegisterInstance(chat);
            // A single EvmetiaRestService is created on first resolve and shared afterwards.
            containerRegistry.RegisterSingleton<IEvmetiaRestService, EvmetiaRestService>();
            containerRegistry.RegisterInstance(UserDialogs.Instance);
        }
    }
}
