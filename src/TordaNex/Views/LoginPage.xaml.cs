/*
 * Login page code-behind whose constructor only builds the layout declared in its paired XAML
 * file.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using System.Net.Http;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Newtonsoft.Json;
using TordaNex.Models;
using MonkeyCache.SQLite;

namespace TordaNex.Views
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }
    }
}
