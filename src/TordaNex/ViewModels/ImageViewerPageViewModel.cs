/*
 * Keeps the filename of an image to preview, taken from the navigation parameters when the page is
 * navigated to and stored through SetProperty.
 */
using TordaNex.Services;
using Prism.Events;
using Prism.Navigation;

namespace TordaNex.ViewModels
{
    public class ImageViewerPageViewModel : ViewModelBase
    {
        public ImageViewerPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, ChatService chat) : base(navigationService, eventAggregator, chat)
        {
            this.Title = "Aperçu Image";
        }

        private string _imageFilename;

        public string ImageFilename
        {
            get => _imageFilename;
            set => SetProperty(ref _imageFilename, value);
        }
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // The "Item" value is cast with as, so a non-string value leaves ImageFilename null
            // instead of throwing.
            this.ImageFilename = parameters["Item"] as string;
        }
    }
}
