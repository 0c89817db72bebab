/*
 * Holds a picture and its title together as one immutable pair, both set once by the constructor.
 */
using Ace.Model;

namespace Ace.ViewModel.Report
{
    public class PictureUpload
    {
        public PictureUpload(Picture picture, string title)
        {
            Picture = picture;
            Title = title;
        }

        public Picture Picture { get; }

        public string Title { get; }
    }
}
