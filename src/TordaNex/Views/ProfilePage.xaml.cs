/*
 * Code-behind for the profile page, whose constructor only loads the XAML-defined content.
 */
using Xamarin.Forms;

namespace TordaNex.Views
{
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();
        }
    }
}
