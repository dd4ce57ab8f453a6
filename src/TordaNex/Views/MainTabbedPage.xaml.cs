/*
 * Tabbed page code-behind; its constructor only builds the layout declared in its paired XAML
 * file.
 */
using TordaNex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TordaNex.Views
{
    public partial class MainTabbedPage : TabbedPage
    {
        #region constructor
        public MainTabbedPage()
        {
            InitializeComponent();
        }
        #endregion
    }
}
