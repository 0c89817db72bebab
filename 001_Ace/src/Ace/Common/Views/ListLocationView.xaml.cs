/*
 * Builds a three-cell form row that shows a label, the current coordinates as text, and a tappable
 * GPS icon. Latitude and Longitude are plain bindable doubles. Whenever either changes,
 * OnPropertyChanged calls UpdateControl to rewrite the coordinate text, and the constructor calls
 * it once so the row starts populated. Tapping the icon does nothing locally beyond running the
 * bound Command, so getting a position and writing it back into the coordinates is up to whatever
 * that command does.
 */
using System;
using System.Windows.Input;
using Ace.Common.Effects;
using Xamarin.Forms;

namespace Ace.Common.Views
{
    public class ListLocationView : ContentView
    {
        /// <summary>
        /// Command defaults to null, which makes an icon tap a no-op, and both coordinates default
        /// to 0.0.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ListLocationView), null);
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(nameof(LabelText), typeof(string), typeof(ListLocationView), string.Empty);
        public static readonly BindableProperty LatitudeProperty = BindableProperty.Create(nameof(Latitude), typeof(double), typeof(ListLocationView), 0.0);
        public static readonly BindableProperty LongitudeProperty = BindableProperty.Create(nameof(Longitude), typeof(double), typeof(ListLocationView), 0.0);

        /// <summary>
        /// Unlike the title label, the position label has no binding, and its text is set only by
        /// UpdateControl.
        /// </summary>
        private Label _positionLabel;
        private Image _image;

        public ListLocationView()
        {
            var label = new Label()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = "Roboto-Regular",
                FontSize = 12
            };
            label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));
            label.Effects.Add(new CustomFontEffect());

            _positionLabel = new Label()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = "Roboto-Regular",
                FontSize = 12
            };
            _positionLabel.Effects.Add(new CustomFontEffect());

            // The icon name is resolved as a platform image resource, and the image sits centred
            // in the 40-unit third column.
            _image = new Image()
            {
                Source = "get_gps24.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // Image has no click event, so a TapGestureRecognizer routes taps to ImageTapped.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ImageTapped;
            _image.GestureRecognizers.Add(tapGestureRecognizer);

            var mainGrid = new Grid()
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(130, GridUnitType.Absolute) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) }
                },
                Children =
                {
                    {
                        new StackLayout()
                        {
                            BackgroundColor=Color.FromHex("#ebebea"),
                            Padding = new Thickness(10),
                            Children =
                            {
                                label
                            }
                        },0,0
                    },{
                        new StackLayout()
                        {
                            BackgroundColor=Color.White,
                            Padding = new Thickness(10),
                            Children =
                            {
                                _positionLabel
                            }
                        },1,0
                    },
                    {
                        new Grid
                        {
                            BackgroundColor=Color.White,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                _image
                            }
                        },2,0
                    }
                }
            };

            Content = mainGrid;
            // Called after _positionLabel exists, so the row shows the default coordinates as
            // "Lat: 0, Long: 0" before any binding has set them.
            UpdateControl();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Each coordinate triggers its own refresh. A view model that updates both in turn
            // causes two rewrites, and the first shows the new latitude next to the old longitude.
            if (propertyName == LatitudeProperty.PropertyName)
            {
                UpdateControl();
            }
            if (propertyName == LongitudeProperty.PropertyName)
            {
                UpdateControl();
            }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public double Latitude
        {
            get { return (double)GetValue(LatitudeProperty); }
            set { SetValue(LatitudeProperty, value); }
        }

        public double Longitude
        {
            get { return (double)GetValue(LongitudeProperty); }
            set { SetValue(LongitudeProperty, value); }
        }

        private void UpdateControl()
        {
            // The format "0.##" rounds to at most two decimals and drops trailing zeros: 51.5074
            // becomes "51.51", 12.5 stays "12.5" and 3.0 becomes "3". ToString without a culture
            // uses the current culture, so the decimal separator may be a comma.
            _positionLabel.Text = $"Lat: {Latitude.ToString("0.##")}, Long: {Longitude.ToString("0.##")}";
        }

        private void ImageTapped(object sender, EventArgs e)
        {
            // The null-conditional skips the call when no Command is bound. Null is passed as the
            // parameter, so the command itself cannot tell which row was tapped.
            Command?.Execute(null);
        }
    }
}
