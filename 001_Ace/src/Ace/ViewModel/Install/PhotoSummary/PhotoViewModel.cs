/*
 * Wraps one step's picture for the photo summary, keeping the view, its id as StepId, a title and
 * whether a picture was given. It turns the picture into an image source on demand. The public
 * constructor chains to the private one and then stores the picture dictionary model.
 */
using Ace.Common;
using Ace.Common.Extensions;
using Ace.Model;
using Prism.Mvvm;

namespace Ace.ViewModel.Install.PhotoSummary
{
    public class PhotoViewModel : BindableBase
    {
        private string _stepId;
        private string _title;
        private bool _hasPhoto;
        private Picture _photo;
        public IPictureDictionaryModel PictureDictionaryModel { get; }

        public Picture Photo
        {
            get { return _photo; }
            set
            {
                _photo = value;
                // PhotoSource is computed from Photo, so bindings to it must be told to read it
                // again.
                RaisePropertyChanged(nameof(PhotoSource));
            }
        }

        public AceView AceView { get; }

        private PhotoViewModel(AceView aceView, Picture picture, string title = null)
        {
            // The field is assigned directly, so no change notification is raised during
            // construction.
            _photo = picture;
            AceView = aceView;
            HasPhoto = picture != null;
            StepId = aceView.Id;
            // An explicit title is used as given; a null title falls back to the view's own title.
            Title = title ?? aceView.Title;
        }

        public PhotoViewModel(AceView aceView, Picture picture, IPictureDictionaryModel picturePictureDictionaryModel, string title = null) : this(aceView, picture ,title)
        {
            PictureDictionaryModel = picturePictureDictionaryModel;
        }

        public string StepId
        {
            get { return _stepId; }
            set
            {
                SetProperty(ref _stepId, value);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
            }
        }

        public bool HasPhoto
        {
            get { return _hasPhoto; }
            set
            {
                SetProperty(ref _hasPhoto, value);
            }
        }

        public Xamarin.Forms.ImageSource PhotoSource
        {
            get
            {
                // No step id or no picture gives no image.
                if (string.IsNullOrWhiteSpace(StepId) || Photo == null)
                {
                    return null;
                }

                // The image is looked up by the picture's Id, not by the step id.
                return ImageHelper.GetPhotoImageSource(Photo.Id);
            }
        }
    }
}
