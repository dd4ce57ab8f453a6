/*
 * Drives the list of client requests, grouped by day. OnNavigatingTo first shows the list cached
 * in Barrel under "/api/RequestLocations". It then either uses the user passed in by the login
 * flow or refreshes the token, falling back to the login page, and finally connects to the hub.
 * Fresh data comes from GetData through ExecuteGetDataCommand, whose IsBusy flag keeps fetches
 * from overlapping. LoginEvent, which this class both publishes and handles, updates the user and
 * refetches. BadgeEvent also refetches, and for texts other than "DECREMENTER" it shows a local
 * notification and plays a sound.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;

using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Plugin.LocalNotification;
using Plugin.Badge;
using Newtonsoft.Json;
using Xamarin.Forms;
using TordaNex.Models;
using TordaNex.Services;
using TordaNex.Events;
using MonkeyCache;
using MonkeyCache.SQLite;
using System.Collections.Generic;

namespace TordaNex.ViewModels
{
	class LastRequestPageViewModel : ViewModelBase2
	{
        private readonly ILocalNotificationService _localNotifications;

        private IEventAggregator _eA;

        private IAudio _audio;

        /// <summary>
        /// Kept in a field so Destroy can unsubscribe the same delegate instance. Because Prism
        /// subscriptions hold weak references by default, the field also keeps the lambda alive.
        /// </summary>
        private Action<User> LoginEventHandler;

        private User _currentUser;
        public User CurrentUser
        {
            get { return _currentUser; }
            set { SetProperty(ref _currentUser, value); }
        }
        /// <summary>
        /// Holds the count of requests with status NOUVELLE as text, or empty when there are none.
        /// The notification message reuses it.
        /// </summary>
        private string _badgeText;
        public string BadgeText
        {
            get { return _badgeText; }
            set { SetProperty(ref _badgeText, value); }
        }

        private string _username;
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }


        private bool _isWarningVisible;
        public bool IsWarningVisible
        {
            get { return _isWarningVisible; }
            set { SetProperty(ref _isWarningVisible, value); }
        }

        private ObservableCollection<GroupedRequestLocationDto> _ordonnances;
        public ObservableCollection<GroupedRequestLocationDto> Ordonnances
        {
            get { return _ordonnances; }
            set { SetProperty(ref _ordonnances, value); }
        }

        /// <summary>
        /// A new command is built on every get. It passes the tapped request under "Item", the key
        /// LastRequestDetailPageViewModel reads.
        /// </summary>
        public DelegateCommand<RequestLocationDto> OrdonnanceTappedCommand
        {
            get
            {
                return new DelegateCommand<RequestLocationDto>(async (RequestLocationDto Ordonnance) =>
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        { "Item", Ordonnance }
                    };
                    await _nav.NavigateAsync("LastRequestDetailPage", param);
                });
            }
        }

        /// <summary>
        /// Prefers Lastname and falls back to Username. Does nothing while no user is set.
        /// </summary>
        void SetUsername()
        {
            if (CurrentUser != null)
            {
                Username = (String.IsNullOrEmpty(CurrentUser.Lastname)) ? CurrentUser.Username : CurrentUser.Lastname;
                IsWarningVisible = !CurrentUser.IsValid;
            }
        }

        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            // load cached list first
            Ordonnances = GroupData(Barrel.Current.Get<List<RequestLocationDto>>("/api/RequestLocations"));

            // A non-empty parameter set is expected to carry "CurrentUser", as sent by
            // LoginPageViewModel and forwarded by MainTabbedPageViewModel. An empty set makes the
            // page refresh the stored token instead.
            if (parameters.Count > 0)
            {
                this.CurrentUser = (parameters["CurrentUser"]) as User;
                SetUsername();
                this.ExecuteGetDataCommand();
                // Publishing also reaches this class's own NotifyLogin. Its second
                // ExecuteGetDataCommand call returns at once while the first fetch still holds
                // IsBusy.
                _eA.GetEvent<LoginEvent>().Publish(CurrentUser);
            } else {
                await RefreshToken();
            }
            await _restService.ConnectToHub();
        }

        /// <summary>
        /// A null user means the token could not be refreshed, so navigation resets to the login
        /// page through an absolute URI. On success the steps match the parameter branch, except
        /// that the fetch starts after the event is published.
        /// </summary>
        async Task RefreshToken()
        {
            User user = await _restService.RefreshToken();
            if (user != null) {
                this.CurrentUser = user;
                SetUsername();
                _eA.GetEvent<LoginEvent>().Publish(user);
                this.ExecuteGetDataCommand();
            } else {
                await _nav.NavigateAsync("/NavigationPage/LoginPage");
            }
        }

        public LastRequestPageViewModel(IEvmetiaRestService RestService, INavigationService nav, IEventAggregator eA) : base(RestService, nav)
        {
            Title = "Requêtes clients";
            _eA = eA;
            // The notification and audio services come from Xamarin's DependencyService rather
            // than from the constructor.
            _localNotifications = DependencyService.Get<ILocalNotificationService>();
            LoginEventHandler = async (User param) => await this.NotifyLogin(param);
            _eA.GetEvent<BadgeEvent>().Subscribe(this.UpdateBadge);
            _eA.GetEvent<LoginEvent>().Subscribe(LoginEventHandler);
            _audio = DependencyService.Get<IAudio>();
            
       }

        /// <summary>
        /// Marshalled to the UI thread because it updates bound properties. The refresh runs before
        /// the notification, so the message shows the new BadgeText. Empty and "DECREMENTER" texts
        /// only refresh.
        /// </summary>
        private void UpdateBadge(String badgeText)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetData();
                if (!String.IsNullOrEmpty(badgeText) && badgeText != "DECREMENTER")
                {

                    LocalNotification notification = new LocalNotification()
                    {
                        NotificationId = 110,
                        Title = "TordaNex",
                        Description = $"Vous avez {BadgeText} demande(s) de produits",
                        ReturningData = "Dummy data",
                    };

                    _localNotifications.Show(notification);

                    _audio.PlayAudio();
                }
            });
        }

        

        /// <summary>
        /// Returns null for null input, which blanks the list when nothing is cached. Groups keep
        /// the order in which their dates first appear and are titled with the long date string.
        /// File names starting with "." lose their first two characters and get Config.ApiUrl and
        /// "/" in front, so "./img/a.jpg" becomes ApiUrl + "/img/a.jpg". These items are changed in
        /// place.
        /// </summary>
        private ObservableCollection<GroupedRequestLocationDto> GroupData(List<RequestLocationDto> data)
        {
            if (data == null)
            {
                return null;
            }
           
            ObservableCollection<GroupedRequestLocationDto> newDataSource = new ObservableCollection<GroupedRequestLocationDto>();
            var itemGroupedBy = data.GroupBy(e => e.DateRequete.Date)
                  .Select(group => new
                  {
                    GroupName = group.Key,
                    Items = group.ToList()
                  });
            foreach (var dayGroup in itemGroupedBy )
            {
                GroupedRequestLocationDto requestGroup =  new GroupedRequestLocationDto() { LongName = dayGroup.GroupName.ToLongDateString() };
                
                foreach (var item in dayGroup.Items) {
                    if (!string.IsNullOrEmpty(item.FileName) && item.FileName.StartsWith("."))
                    {
                        item.FileName = Config.ApiUrl + "/" + item.FileName.Remove(0, 2);
                    }
                    requestGroup.Add(item);
                }

                newDataSource.Add(requestGroup);
            }
            return newDataSource;
        }

       
        /// <summary>
        /// With 3 requests in status NOUVELLE, BadgeText becomes "3", the app badge 3, and the
        /// sound plays; with none, both are cleared. A null result or any exception leaves the list
        /// and the badge as they were.
        /// </summary>
        private async Task GetData()
        {
            try
            {
                List<RequestLocationDto> data = await _restService.GetOrdonnances();
                if (data != null)
                {
                    int newRequests = data.Where(e => e.Statut == Statut.NOUVELLE).Count();
                    if (newRequests > 0)
                    {
                        BadgeText = newRequests.ToString();
                        CrossBadge.Current.SetBadge(newRequests);

                        _audio.PlayAudio();

                    }
                    else
                    {
                        BadgeText = "";
                        CrossBadge.Current.ClearBadge();
                    }

                 
  
                    Ordonnances = GroupData(data);
               }
            } catch {

            }

        }

        /// <summary>
        /// Handles LoginEvent, including the events this class publishes itself.
        /// </summary>
        async Task NotifyLogin(User obj)
        {
            IsWarningVisible = !obj.IsValid;
            CurrentUser = obj;
            SetUsername();
            this.ExecuteGetDataCommand();
        }

        Command refreshListCommand;
        /// <summary>
        /// Disabled while IsBusy is true. The ChangeCanExecute calls around the fetch make the view
        /// re-query that state.
        /// </summary>
        public Command RefreshListCommand => refreshListCommand ?? (refreshListCommand = new Command(this.ExecuteGetDataCommand, () => !IsBusy));

        async void ExecuteGetDataCommand()
        {
            // IsBusy is set before the first await, so a second call made while a fetch is pending
            // returns at once. Because the method is async void, callers cannot await the fetch.
            if (IsBusy) return;

            IsBusy = true;
            RefreshListCommand.ChangeCanExecute();

           await GetData();
                IsBusy = false;
                RefreshListCommand.ChangeCanExecute();
            
        }

        /// <summary>
        /// Unsubscribes both handlers so events published later no longer reach this instance.
        /// </summary>
        public override void Destroy()
        {
            _eA.GetEvent<BadgeEvent>().Unsubscribe(this.UpdateBadge);
            _eA.GetEvent<LoginEvent>().Unsubscribe(LoginEventHandler);
        }
    }
}
