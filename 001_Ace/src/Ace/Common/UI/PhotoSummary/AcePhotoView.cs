/*
 * A ScrollView subclass that adds three TwoWay bindable properties: ImageName, ImageSource and
 * IsActive. Nothing in this class reads them or builds content from them; they only hold values
 * set by bindings, styles or triggers.
 */
using Xamarin.Forms;

namespace Ace.Common.PhotoView
{
    public class AcePhotoView : ScrollView
    {
        public static readonly BindableProperty ImageNameProperty =
            BindableProperty.Create(
                propertyName: "ImageName",
                returnType: typeof(string),
                declaringType: typeof(AcePhotoView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The default is a null ImageSource.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(
                propertyName: "ImageSource",
                returnType: typeof(ImageSource),
                declaringType: typeof(AcePhotoView),
                defaultValue: default(ImageSource),
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly BindableProperty IsActiveProperty =
            BindableProperty.Create(
                propertyName: "IsActive",
                returnType: typeof(bool),
                declaringType: typeof(AcePhotoView),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay);

        public string ImageName
        {
            get
            {
                return (string)GetValue(ImageNameProperty);
            }
            set
            {
                SetValue(ImageNameProperty, value);
            }
        }

        /// <summary>
        /// The converter lets XAML set ImageSource from a plain string.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        public bool IsActive
        {
            get
            {
                return (bool)GetValue(IsActiveProperty);
            }
            set
            {
                SetValue(IsActiveProperty, value);
            }
        }
    }
}
