/*
 * Code-behind for the image viewer page; it only loads compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TordaNex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageViewerPage : ContentPage
	{
		public ImageViewerPage ()
		{
			InitializeComponent ();
		}
	}
}
