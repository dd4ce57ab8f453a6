/*
 * Code-behind for a Xamarin.Forms page whose constructor only builds the layout its XAML declares.
 */
using Xamarin.Forms;

namespace TordaNex.Views
{
    public partial class PharmacieDetailPage : ContentPage
    {
        public PharmacieDetailPage()
        {
            InitializeComponent();
        }
    }
}
