/*
 * Tabbed page that, when navigated to, hands the same parameters to each child page and to each
 * child's binding context whenever either implements INavigatingAware.
 */
using Xamarin.Forms;

using Prism.Navigation;

namespace TordaNex.ViewModels
{
    public class MainTabbedPageViewModel : TabbedPage, INavigatingAware
    {
        public MainTabbedPageViewModel()
        {
            Title = "EVMETIA";
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
            foreach(Page page in Children)
            {
                (page as INavigatingAware)?.OnNavigatingTo(parameters);
                (page?.BindingContext as INavigatingAware)?.OnNavigatingTo(parameters);
            }
        }
    }
}
