/*
 * Lets the user answer one client request. OnNavigatingTo takes the RequestLocationDto passed as
 * "Item" and fills an editable Products list, either from the request's own products or, when it
 * has none, from tokens in its Comments. It then sizes the list view to match. The user edits rows
 * with the add and remove commands, then either sends a response listing the named products or
 * declines. Both paths read the device location through Utils.getLocation and go through SendData,
 * which on a successful post returns to the previous page and publishes the BadgeEvent that
 * LastRequestPageViewModel handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using TordaNex.Helpers;
using TordaNex.Models;
using TordaNex.Services;
using TordaNex.Events;

namespace TordaNex.ViewModels {
    class LastRequestDetailPageViewModel : ViewModelBase2
    {
        /// <summary>
        /// Used here only to publish BadgeEvent once a response has been accepted.
        /// </summary>
        private  IEventAggregator _eA;

        private RequestLocationDto _ordonnance;
        public RequestLocationDto Ordonnance
        {
            get { return _ordonnance; }
            set { SetProperty(ref _ordonnance, value); }
        }

        /// <summary>
        /// Set in OnNavigatingTo to true only when the request status is NOUVELLE.
        /// </summary>
        private bool _isButtonVisible;
        public bool IsButtonVisible
        {
            get { return _isButtonVisible; }
            set { SetProperty(ref _isButtonVisible, value); }
        }

        /// <summary>
        /// Every write uses minLvHeigth plus rowHeight per product, so 3 products give 75 + 3*50 =
        /// 225.
        /// </summary>
        private int _lvHeigth;
        public int lvHeigth
        {
            get { return _lvHeigth; }
            set { SetProperty(ref _lvHeigth, value); }
        }

        /// <summary>
        /// Reset to true on each navigation. It is sent as EstTotal, and when true it also forces
        /// EstDisponible to true.
        /// </summary>
        private bool _haveAllProducts;
        public bool HaveAllProducts
        {
            get { return _haveAllProducts; }
            set { SetProperty(ref _haveAllProducts, value); }
        }

        private ObservableCollection<Product> _products;
        public ObservableCollection<Product> Products
        {
            get { return _products; }
            set { SetProperty(ref _products, value); }
        }

        DelegateCommand<string> _tapCommand;
        public DelegateCommand<string> TapCommand => _tapCommand ?? (_tapCommand = new DelegateCommand<string>(ExecuteTapCommand));

        /// <summary>
        /// The command parameter is ignored. The image opened is the request's FileName, which
        /// LastRequestPageViewModel.GroupData may already have turned into an address under
        /// Config.ApiUrl.
        /// </summary>
        async void ExecuteTapCommand(string parameter)
        {
            NavigationParameters param = new NavigationParameters
            {
                { "Item", Ordonnance.FileName }
            };
            await _nav.NavigateAsync("ImageViewerPage", param);
        }
        DelegateCommand _sendResponseCommand;
        public DelegateCommand SendResponseCommand => _sendResponseCommand ?? (_sendResponseCommand = new DelegateCommand(async ()=> await ExecuteSendResponseCommandAsync()));

        /// <summary>
        /// EstDisponible is true when all products are available or the list holds at least one
        /// row, and rows with blank names still count toward that.
        /// </summary>
        async Task ExecuteSendResponseCommandAsync() {
            var location = await Utils.getLocation();
            var response = new ResponseLocationDto
            {
                Id = 0,
                RequestLocationId = Ordonnance.Id,
                EstTotal = HaveAllProducts,
                EstDisponible = HaveAllProducts || Products.Count>0,
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Products = new List<ProductDto>()
            };
            foreach (Product p in Products)
            {
                // Only rows with a non-blank ProductName are copied into the payload, and each
                // keeps its NumProduct.
                if (!String.IsNullOrWhiteSpace(p.ProductName))
                {
                    response.Products.Add(new ProductDto()
                    {
                        NumProduct = p.NumProduct,
                        ProductName = p.ProductName,
                        ProductPrice = p.ProductPrice,
                        EstEquivalent = p.EstEquivalent
                    });
                }
            }
            await SendData(response);
        }

        /// <summary>
        /// If PostResponse returns false, the page stays open and nothing is published. On success
        /// the page is popped first and "DECREMENTER" is published;
        /// LastRequestPageViewModel.UpdateBadge answers that with a refresh but no local
        /// notification.
        /// </summary>
        private async Task SendData(ResponseLocationDto response)
        {
            if (await _restService.PostResponse(response)) {
                await _nav.GoBackAsync();
                _eA.GetEvent<BadgeEvent>().Publish("DECREMENTER");
            }

        }

        DelegateCommand _sendDeclineCommand;
        public DelegateCommand sendDeclineCommand => _sendDeclineCommand ?? (_sendDeclineCommand = new DelegateCommand(async ()=> await ExecutesendDeclineCommandAsync()));

        /// <summary>
        /// Declining sends both flags as false with the device location and leaves the response's
        /// Products unset.
        /// </summary>
        async Task ExecutesendDeclineCommandAsync() {
            var location = await Utils.getLocation();
            var response = new ResponseLocationDto
            {
                Id = 0,
                RequestLocationId = Ordonnance.Id,
                EstTotal = false,
                EstDisponible = false,
                Latitude = location.Latitude,
                Longitude = location.Longitude
            };
            await SendData(response);
        }


        DelegateCommand _addProductCommand;
        public DelegateCommand AddProductCommand => _addProductCommand ?? (_addProductCommand = new DelegateCommand(ExecuteAddProductCommand));

        void ExecuteAddProductCommand()
        {

            // A new row gets the number after the current count and an empty name, so it is
            // skipped when sending unless the user types a name.
            Products.Add(new Product() {NumProduct= Products.Count+1, ProductName=""});
            lvHeigth = minLvHeigth + (Products.Count*rowHeight);
        }


        DelegateCommand<Product> _removeProductCommand;
        public DelegateCommand<Product> RemoveProductCommand =>
            _removeProductCommand ?? (_removeProductCommand = new DelegateCommand<Product>(ExecuteRemoveProductCommand));

        const int minLvHeigth = 75;
        const int rowHeight = 50;
        /// <summary>
        /// Removes the first row whose ProductName equals the given one, so with duplicate names
        /// the earliest match goes. Null input or no match changes nothing, and the remaining rows
        /// keep their NumProduct.
        /// </summary>
        void ExecuteRemoveProductCommand(Product product)
        {
            if (product != null)
            {
                Product itemToRemove = Products.Where(itm => itm.ProductName == product.ProductName).FirstOrDefault();
                if (itemToRemove != null)
                {
                    Products.Remove(itemToRemove);
                    
                    lvHeigth = minLvHeigth + (Products.Count*rowHeight);
                }
            }

        }
        


        public LastRequestDetailPageViewModel(IEvmetiaRestService RestService, INavigationService nav, IEventAggregator eA) : base(RestService, nav)
        {
            Title = "Détail requête";
            _eA = eA;
        }

       

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // The code expects a RequestLocationDto under "Item". The reads that follow
            // dereference it and its Products list without a null check.
            this.Ordonnance = (parameters["Item"]) as RequestLocationDto;

            HaveAllProducts = true;

            IsButtonVisible = this.Ordonnance.Statut == Statut.NOUVELLE;
            Products = new ObservableCollection<Product>();
            if (Ordonnance.Products.Count > 0)
            {
                foreach (var p in Ordonnance.Products)
                {
                    var product = new Product()
                    {
                        NumProduct = Products.Count + 1,
                        ProductName = p.ProductName,
                        ProductPrice = p.ProductPrice,
                        EstEquivalent = p.EstEquivalent
                    };
                    Products.Add(product);
                }
                
            }
            else
            {
                string comments = "";
                if (Ordonnance.Comments!=null) comments = Ordonnance.Comments;

                // Comments are split on spaces, semicolons and commas, with empty pieces dropped.
                // Each piece becomes a row named "Produit" plus that piece, so "12; 7" yields
                // Produit12 and Produit7. Null or blank Comments yield no rows.
                var ids = comments.Split(" ;,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (var i in ids)
                {
                    var product = new Product() { NumProduct = Products.Count + 1, ProductName = "Produit" + i, ProductPrice = null};
                    Products.Add(product);
                }
            }
            lvHeigth = minLvHeigth + (Products.Count * rowHeight);
        }
    }
}
