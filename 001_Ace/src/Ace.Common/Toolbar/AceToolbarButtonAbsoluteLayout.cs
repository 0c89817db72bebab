/*
 * Builds a tappable toolbar button: a centered image with a small round badge placed at the
 * image's upper-right corner. The badge shows BadgeNumber on red, or a FontAwesome glyph on green
 * when Checked is true. It is hidden when the number is below 1 and Checked is false. A tap raises
 * Tapped, runs TappedCommand if it can execute, and then fades the button to 0.2 opacity and back.
 */
using System;
using System.Windows.Input;
using Ace.Common.Badge;
using Xamarin.Forms;

namespace Ace.Common.Toolbar
{
    public class AceToolbarButtonAbsoluteLayout : AbsoluteLayout
    {
        /// <summary>
        /// This is the badge's side length; it is also used to center the badge on the image
        /// corner.
        /// </summary>
        private const int BADGE_SIZE = 20;

        public static readonly BindableProperty BadgeNumberProperty = BindableProperty.Create(nameof(BadgeNumber), typeof(int), typeof (AceToolbarButtonAbsoluteLayout), 0, BindingMode.OneWay);
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool), typeof(AceToolbarButtonAbsoluteLayout), false, BindingMode.OneWay);
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(propertyName: nameof(Source), returnType: typeof(ImageSource), declaringType: typeof(AceToolbarButtonAbsoluteLayout), defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// The names here are string literals, so they must stay equal to the TappedCommand and
        /// TappedCommandParameter property names.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create("TappedCommand", typeof(ICommand), typeof(AceToolbarButtonAbsoluteLayout), null, BindingMode.OneWay);
        public static readonly BindableProperty TappedCommandParameterProperty = BindableProperty.Create("TappedCommandParameter", typeof(object), typeof(AceToolbarButtonAbsoluteLayout), null, BindingMode.OneWay);

        public event EventHandler<EventArgs> Tapped;

        private Image _image;
        private readonly AceBadge _badge;

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Both BadgeNumber and Checked route to the same update, so the badge always reflects
            // the pair together.
            if (propertyName == BadgeNumberProperty.PropertyName)
            {
                UpdateBadge();
            }

            if (propertyName == CheckedProperty.PropertyName)
            {
                UpdateBadge();
            }
        }

        /// <summary>
        /// The badge is centered on the image's top-right corner. For a 40x40 button with a 24x24
        /// image, it is placed at x 20 + 12 - 10 = 22 and y 20 - 12 - 10 = -2.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A size of -1 means no real size has been allocated yet, so the badge is not
            // repositioned.
            if (width == -1.0 || height == -1.0)
                return;

            //Update layout
            SetLayoutBounds(_badge, new Rectangle(width/2 + _image.Width/2 - (BADGE_SIZE/2), height/2 - _image.Height/2 - (BADGE_SIZE/2), BADGE_SIZE, BADGE_SIZE));
        }

        public int BadgeNumber
        {
            get { return (int) GetValue(BadgeNumberProperty); }
            set { SetValue(BadgeNumberProperty, value); }
        }

        public bool Checked
        {
            get { return (bool) GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        /// <summary>
        /// Image source
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get { return (ImageSource) GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        public object TappedCommandParameter
        {
            get { return GetValue(TappedCommandParameterProperty); }
            set { SetValue(TappedCommandParameterProperty, value); }
        }

        public AceToolbarButtonAbsoluteLayout()
        {
            //image
            _image = new Image();
            // Proportional position 0.5,0.5 with AutoSize centers the image at its natural size.
            SetLayoutFlags(_image, AbsoluteLayoutFlags.PositionProportional);
            SetLayoutBounds(_image, new Rectangle(0.5, 0.5, AutoSize, AutoSize));
            _image.SetBinding(Image.SourceProperty, new Binding(nameof(Source), source:this));
			Children.Add(_image);

            //badge
            _badge = new AceBadge
            {
                BoxColor = Color.Red, 
                TextColor = Color.White,
                FontSize = 10,
                WidthRequest = BADGE_SIZE, 
                HeightRequest = BADGE_SIZE
            };
            // No proportional flags are set, so the absolute bounds computed in OnSizeAllocated
            // are used as given.
            SetLayoutFlags(_badge, AbsoluteLayoutFlags.None);
            Children.Add(_badge);

            // The recognizer is on the whole layout, so a tap anywhere on the button counts, not
            // only on the image.
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += ImageTapped;
            GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Subscribers and the command run before the fade starts, so the 200 ms animation does not
        /// delay them.
        /// </summary>
        private async void ImageTapped(object sender, EventArgs e)
        {
            if (Tapped != null)
            {
                Tapped(this, new EventArgs());
            }

            if (TappedCommand != null && TappedCommand.CanExecute(TappedCommandParameter))
            {
                TappedCommand.Execute(TappedCommandParameter);
            }

            await this.FadeTo(0.2, 100, Easing.Linear);
            await this.FadeTo(1, 100, Easing.Linear);
        }

        private void UpdateBadge()
        {
            // Checked takes precedence below: a checked button shows the glyph even when
            // BadgeNumber is positive.
            if (BadgeNumber < 1 && !Checked)
            {
                _badge.IsVisible = false;
                return;
            }

            if (Checked)
            {
                _badge.FontFamily = "FontAwesome";
                _badge.FontSize = 10;
                _badge.Text = "\uF00C";
				_badge.BoxColor = Color.Green;
            }
            else
            {
                _badge.FontFamily = "Roboto-Regular";
                _badge.FontSize = 13;
                // BadgeNumber 5 shows "5" on red. More digits widen the badge through AceBadge's
                // text-based width.
                _badge.Text = BadgeNumber.ToString();
				_badge.BoxColor = Color.Red;
            }

            _badge.IsVisible = true;
        }
    }
}
