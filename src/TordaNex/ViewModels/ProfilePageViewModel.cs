/*
 * Holds the profile page's CurrentUser and logs out: the constructor subscribes OnLogin to
 * LoginEvent so each User published later becomes CurrentUser, Destroy removes that handler, and
 * LogoutCommand deletes the stored token and username before navigating to the login page.
 */
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Essentials;
using TordaNex.Events;
using TordaNex.Models;
using TordaNex.Services;

namespace TordaNex.ViewModels
{
    class ProfilePageViewModel : ViewModelBase2
    {
        private IEventAggregator _eA;

        private User _currentUser;
        public User CurrentUser
        {
            get { return _currentUser; }
            set { SetProperty(ref _currentUser, value); }
        }

        DelegateCommand _logoutCommand;
        public DelegateCommand LogoutCommand => _logoutCommand ?? (_logoutCommand = new DelegateCommand(async ()=> await ExecuteLogoutCommand()));

        async Task ExecuteLogoutCommand()
        {
            SecureStorage.Remove("oauth_token");
            SecureStorage.Remove("username");
            // The leading slash replaces the main page rather than pushing onto the current stack.
            await _nav.NavigateAsync("/NavigationPage/LoginPage");
        }

        public ProfilePageViewModel(IEvmetiaRestService RestService, INavigationService nav, IEventAggregator eA) : base(RestService, nav)
        {
            Title = "Profil";
            _eA = eA;
            // A User published before this subscription is not replayed, so CurrentUser stays null
            // until the next publish.
            _eA.GetEvent<LoginEvent>().Subscribe(this.OnLogin);
        }

        void OnLogin(User user)
        {
            CurrentUser = user;
        }

        public override void Destroy()
        {
            _eA.GetEvent<LoginEvent>().Unsubscribe(this.OnLogin);
        }
    }
}
