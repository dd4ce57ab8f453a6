/*
 * Shows one pharmacy received as "Item" and offers three device actions: dialling a number given
 * as a command parameter, opening the map app with driving directions to the pharmacy, and showing
 * how far away it is. Each action catches every exception, so a failure leaves the page unchanged
 * instead of surfacing an error. The distance is computed once, right after the pharmacy is set in
 * OnNavigatingTo.
 */
using System;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using TordaNex.Models;
using TordaNex.Services;
using TordaNex.Helpers;

namespace TordaNex.ViewModels
{
    class PharmacieDetailPageViewModel : ViewModelBase2
    {
        private Pharmacie _pharmacie;
        public Pharmacie Pharmacie
        {
            get { return _pharmacie; }
            set { SetProperty(ref _pharmacie, value); }
        }

        private string _localisation;
        public string Localisation
        {
            get { return _localisation; }
            set { SetProperty(ref _localisation, value); }
        }

        private string _distanceToPharmacie;
        public string DistanceToPharmacie
        {
            get { return _distanceToPharmacie; }
            set { SetProperty(ref _distanceToPharmacie, value); }
        }

        DelegateCommand<string> _callOperatorCommand;
        /// <summary>
        /// The number to dial comes from the command parameter bound in the view, not from the
        /// Pharmacie property.
        /// </summary>
        public DelegateCommand<string> CallOperatorCommand => _callOperatorCommand ?? (_callOperatorCommand = new DelegateCommand<string>(async (number) => await ExecuteCallOperatorCommand(number)));

        public async Task ExecuteCallOperatorCommand(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException)
            {
                // Number was null or white space

            }
            catch (FeatureNotSupportedException)
            {
                // Phone Dialer is not supported on this device.

            }
            catch (Exception)
            {
                // Other error has occurred.
            }

        }


        DelegateCommand _localiseCommand;
        public DelegateCommand LocaliseCommand => _localiseCommand ?? (_localiseCommand = new DelegateCommand(async ()=> await ExecuteLocaliseCommandAsync()));

        async Task ExecuteLocaliseCommandAsync()
        {
            try
            {
                // The pharmacy's latitude and longitude become the map destination, opened in
                // driving mode.
                var location = new Location(Pharmacie.Latitude, Pharmacie.Longitude);
                var options = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };
                await Map.OpenAsync(location, options);
            }
            catch (FeatureNotSupportedException)
            {
                // Map is not supported on this device        
            }
            catch (PermissionException)
            {
                // Permissions not granted
            }
            catch (Exception)
            {
                // Other error has occurred.
            }

        }

        /// <summary>
        /// Takes the device position from Utils.getLocation and computes the great-circle distance
        /// in kilometres. The text uses two decimals in the current culture, so 3.456 km shows as
        /// "3.46", or "3,46" under a French culture. A null Pharmacie or a failed location lookup
        /// lands in a catch and leaves DistanceToPharmacie as it was.
        /// </summary>
        public async Task calculeDistance()
        {
            try
            {
                var location = await Utils.getLocation();
                var targetLocation = new Location(Pharmacie.Latitude, Pharmacie.Longitude);
                var distance = Location.CalculateDistance(location, targetLocation, DistanceUnits.Kilometers);
                DistanceToPharmacie = "Vous êtes à " + distance.ToString("0.00") + "km environ de cette pharmacie";
            }
            catch (FeatureNotSupportedException)
            {
                // Thrown when platform does not support distance unit.
            }
            catch (PermissionException)
            {
                // Permissions not granted
            }
            catch (Exception)
            {
                // Other error has occurred.
            }

        }


        public PharmacieDetailPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Détail pharmacie";
        }

        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // Must be set before calculeDistance runs, because the distance reads these
            // coordinates.
            this.Pharmacie = (parameters["Item"]) as Pharmacie;

            await calculeDistance();
        }
    }
}
