using Prism.Navigation;
using TordaNex.Services;

namespace TordaNex.ViewModels
{
    // The base of the view models that talk to the EVMETIA server.
    public class ViewModelBase2 : ViewModelBase
    {
        protected IEvmetiaRestService _restService;

        public ViewModelBase2(IEvmetiaRestService RestService, INavigationService nav) : base(nav)
        {
            _restService = RestService;
        }
    }
}
