/*
 * Signs the user in, either with the typed username and password or through a token refresh on
 * arrival when SecureStorage already holds "oauth_token". Both paths end in successLogin. It
 * resets navigation to the main tabbed page and passes the user as "CurrentUser", the key
 * LastRequestPageViewModel reads once MainTabbedPageViewModel forwards the parameters. When the
 * service returns no user, the page simply stays as it is.
 */
using System;
using System.Threading.Tasks;
using TordaNex.Models;
using TordaNex.Services;
using TordaNex.ViewModels;

using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Essentials;

namespace TordaNex.ViewModels
{
    class LoginPageViewModel : ViewModelBase2
    {
        private bool _hasNavigationBar;
        public bool HasNavigationBar
        {
            get { return _hasNavigationBar; }
            set { SetProperty(ref _hasNavigationBar, value); }
        }

        private string _userName;
        public string Username
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        DelegateCommand _connexionCommand;
        public DelegateCommand ConnexionCommand => _connexionCommand ?? (_connexionCommand = new DelegateCommand(async ()=> await ExecuteConnexionCommand()));

        async Task ExecuteConnexionCommand()
        {
            await Login();
        }
        

        public LoginPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "EVMETIA";
            HasNavigationBar = false;
        }

        async Task Login()
        {
            var currentUser = await _restService.Login(new LoginDto(){ Username = Username, Password = Password });
            
            if (currentUser != null)
            {
                await this.successLogin(currentUser);
            }
 
        }


        async Task RefreshToken()
        {
            User currentUser = await _restService.RefreshToken();

            if (currentUser != null)
            {
                await this.successLogin(currentUser);
            }
        }

        async Task successLogin(User currentUser)
        {
            var param = new NavigationParameters();
            param.Add("CurrentUser", currentUser);
            // The leading slash makes this an absolute navigation that replaces the stack, so
            // going back does not return to the login page.
            await _nav.NavigateAsync("/NavigationPage/MainTabbedPage", param);
        }

        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            HasNavigationBar = false;
            try
            {
                // Any exception from secure storage or from the refresh is swallowed, which leaves
                // the user on the login form.
                if (await SecureStorage.GetAsync("oauth_token") != null)
                {
                    await RefreshToken();
                }
            } catch (Exception)
            {

            }
            
        }
    }
}
