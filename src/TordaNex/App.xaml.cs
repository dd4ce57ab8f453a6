using Acr.UserDialogs;
using TordaNex.ViewModels;
using TordaNex.Views;
using MonkeyCache.SQLite;
using Prism;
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
    public partial class App
    {
        public App() : this(null) { }

        public App(IPlatformInitializer initializer) : base(initializer) { }

        public static App Current => Application.Current as App;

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

        protected override async void OnInitialized()
        {
            InitializeComponent();

            Barrel.ApplicationId = "TordaNex";

            MessagingCenter.Instance.Subscribe<Plugin.LocalNotification.LocalNotificationTappedEvent>(this, typeof(Plugin.LocalNotification.LocalNotificationTappedEvent).FullName, LoadPageFromNotification);
            await navigateToMainPage();
        }

        async void LoadPageFromNotification(Plugin.LocalNotification.LocalNotificationTappedEvent e)
        {
            if (string.IsNullOrWhiteSpace(e.Data))
            {
                return;
            }

            await navigateToMainPage();
        }
    }
}
