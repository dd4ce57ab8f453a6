/*
 * Lists the on-duty pharmacies for the city code "YDE", fetched again each time the page is
 * navigated to. Tapping one opens the detail page and passes it as "Item", the key
 * PharmacieDetailPageViewModel reads.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using TordaNex.Models;
using TordaNex.Services;

namespace TordaNex.ViewModels
{
    class PharmacieGardePageViewModel : ViewModelBase2
    {
        private ObservableCollection<Pharmacie> _pharmacies;
        public ObservableCollection<Pharmacie> Pharmacies
        {
            get { return _pharmacies; }
            set { SetProperty(ref _pharmacies, value); }
        }

        public PharmacieGardePageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Pharmacies de garde";
        }

         public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            await GetData();
        }

        
        /// <summary>
        /// A new command is built on every get, and each one navigates with the tapped pharmacy as
        /// its parameter.
        /// </summary>
        public DelegateCommand<Pharmacie> PharmacieTappedCommand
        {
            get
            {
                return new DelegateCommand<Pharmacie>(async (Pharmacie Pharmacie) =>
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        { "Item", Pharmacie }
                    };
                    await _nav.NavigateAsync("PharmacieDetailPage", param);
                });
            }
        }

        private async Task GetData()
        {
            string ville = "YDE";

            List<Pharmacie> data = await _restService.GetPharmacieGarde(ville);
            // A null result keeps the previous list. Otherwise the whole collection is replaced
            // rather than updated item by item.
            if (data!=null) {
                Pharmacies =new ObservableCollection<Pharmacie>(data);    
            }
            
        }
 
    }
}
