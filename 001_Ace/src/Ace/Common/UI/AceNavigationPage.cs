using Xamarin.Forms;

namespace Ace.Common
{
    /// <summary>
    /// Base class for the Pages in this project. Its purpose is to have common functionality
    /// for all pages.
    /// </summary>
    public class AceNavigationPage : NavigationPage, IAcePage
    {
        public AceNavigationPage()
        { }

        /// <summary>
        /// Wraps the given root page as the first page of the navigation stack.
        /// </summary>
        public AceNavigationPage(Xamarin.Forms.Page root) : base(root)
        { }

        /// <summary>
        /// Icon used when tab-item is selected
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource SelectedIcon
        {
            get { return (ImageSource)GetValue(SelectedIconProperty); }
            set { SetValue(SelectedIconProperty, value); }
        }

        /// <summary>
        /// Declared again here because this derives from NavigationPage, not AceContentPage. Both
        /// expose SelectedIcon through IAcePage.
        /// </summary>
        public static readonly BindableProperty SelectedIconProperty =
            BindableProperty.Create(
                propertyName: "SelectedIcon",
                returnType: typeof(ImageSource),
                declaringType: typeof(AceNavigationPage),
                defaultValue: default(ImageSource),
                defaultBindingMode: BindingMode.TwoWay);
    }
}
