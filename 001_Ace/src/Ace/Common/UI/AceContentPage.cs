using Ace.Common.Behaviors;
using Xamarin.Forms;

namespace Ace.Common
{
    /// <summary>
    /// Base class for the Pages in this project. Its purpose is to have common functionality
    /// for all pages.
    /// </summary>
    public class AceContentPage : ContentPage, IAcePage
    {
        protected AceContentPage()
        {
            // Sets the back-button text shown on pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, "BACK");
        }

        /// <summary>
        /// base runs first, then a binding context implementing IPageApperaingAware is told. Other
        /// binding contexts are ignored.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as IPageApperaingAware)?.OnPageAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as IPageApperaingAware)?.OnPageDisappearing();
        }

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
        /// Default is null, so a page shows no distinct selected icon unless one is set.
        /// </summary>
        public static readonly BindableProperty SelectedIconProperty =
            BindableProperty.Create(
                propertyName: "SelectedIcon",
                returnType: typeof(ImageSource),
                declaringType: typeof(AceContentPage),
                defaultValue: default(ImageSource),
                defaultBindingMode: BindingMode.TwoWay);
    }
}
