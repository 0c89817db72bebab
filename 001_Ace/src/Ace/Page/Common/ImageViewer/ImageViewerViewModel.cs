/*
 * Shows one image taken from a navigation payload and leaves by navigating back. DoneCommand is
 * disabled while that navigation runs.
 */
using Ace.Common;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.ViewModel;
using Ace.Payload;
using Prism.Commands;
using Prism.Navigation;

namespace Ace.Page.Common
{
	public class ImageViewerViewModel : AceViewModelBase, INavigationAware
	{
		private string _imageSource;
		private string _imageName;

		public ImageViewerViewModel (INavigationService navigationService,
			ILogWriter logWriter)
			: base(navigationService, logWriter)
		{
			// ObservesCanExecute re-evaluates the command whenever CanNavigate changes, so Done
			// disables it until the back navigation finishes.
			DoneCommand = new DelegateCommand (Done).ObservesCanExecute (() => CanNavigate);
		}

		public string ImageName {
			get { return _imageName; }
			set { SetProperty (ref _imageName, value); }
		}

		public string ImageSource {
			get { return _imageSource; }
			set { SetProperty (ref _imageSource, value); }
		}

		public DelegateCommand DoneCommand { get; }

		public void OnNavigatedFrom (NavigationParameters parameters)
		{
		}

		public void OnNavigatedTo (NavigationParameters parameters)
		{
		}

		public void OnNavigatingTo (NavigationParameters parameters)
		{
			var imageViewerPayload = parameters.GetPayload<ImageViewerPayload> ();
			// Local resources go to ImageName and anything else goes to ImageSource, so each visit
			// sets only one of them.
			if (imageViewerPayload.IsLocalResource) {
				ImageName = imageViewerPayload.ImageName;
			} else {
				ImageSource = imageViewerPayload.ImageName;
			}
		}

		public async void Done ()
		{
			// Cleared before awaiting so that a second tap cannot start another back navigation.
			CanNavigate = false;
			await NavigationService.GoBackAsync ();
			CanNavigate = true;
		}
	}
}
