/*
 * Xamarin.Forms page code-behind; its constructor loads the layout declared in the page's XAML.
 */
using Prism.Navigation;
using Xamarin.Forms;
using TordaNex.Converters;
using TordaNex.Helpers;

namespace TordaNex.Views
{
    public partial class LastRequestPage : ContentPage
    {
        public LastRequestPage()
        {
            // Without this call the XAML-declared controls are never created.
            InitializeComponent();
        }
    }
}
