/*
 * Xamarin.Forms page whose constructor only loads its XAML-declared layout.
 */
using Xamarin.Forms;

namespace TordaNex.Views
{
    public partial class PharmacieGardePage : ContentPage
    {
        public PharmacieGardePage()
        {
            // Must run first so that named XAML elements exist before use.
            InitializeComponent();
        }
    }
}
