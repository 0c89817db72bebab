/*
 * Titled group of photo view models for a grouped list. Both constructors set the title and add
 * the given items in order.
 */
using System.Collections.ObjectModel;

namespace Ace.ViewModel.Install.PhotoSummary
{
    public class Section : ObservableCollection<PhotoViewModel>
    {
        public Section(string title, PhotoViewModel item)
        {
            Title = title;
            Add(item);
        }

        public Section(string title, params PhotoViewModel[] items)
        {
            Title = title;
            foreach (var item in items)
            {
                Add(item);
            }
        }
        public string Title { get; }
    }
}
