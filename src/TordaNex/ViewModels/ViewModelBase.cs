/*
 * Base for view models: keeps the page's navigation service in _nav for subclasses, exposes
 * bindable Title and IsBusy, and gives empty OnNavigatingTo and Destroy that subclasses override
 * to act when their page is navigated to or torn down.
 */
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using TordaNex.Services;

namespace TordaNex.ViewModels
{
    public class ViewModelBase : BindableBase, INavigatingAware, IDestructible
    {
        /// <summary>
        /// Set once by the constructor; subclasses navigate with it.
        /// </summary>
        protected INavigationService _nav;

        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public ViewModelBase(INavigationService navigationService, IEventAggregator eventAggregator, ChatService chat) : this(navigationService)
        {
        }

        protected ViewModelBase(INavigationService navigationService)
        {
            _nav = navigationService;
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public virtual void Destroy()
        {
        }
    }
}
