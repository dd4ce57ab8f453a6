/*
 * Code-behind that only builds the page from its XAML.
 */
using Xamarin.Forms;

namespace TordaNex.Views
{
    public partial class LastRequestDetailPage : ContentPage
    {
        public LastRequestDetailPage()
        {
            InitializeComponent();
        }
    }
}
