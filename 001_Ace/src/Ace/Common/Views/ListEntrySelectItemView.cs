/*
 * Builds a one-row form field in code: a fixed-width label cell, a stretching text entry and a
 * tappable image cell. LabelText, EntryText and ImageSource are bindable properties that the inner
 * controls bind to, with this view as the source. Changing IsValid recolours the entry cell.
 * Tapping the image raises Tapped, runs TappedCommand when it can execute, then briefly fades the
 * image.
 */
using System;
using System.Windows.Input;
using Ace.Common.Effects;
using Xamarin.Forms;

namespace Ace.Common.Views
{
    public class ListEntrySelectItemView : ContentView
    {
        

        public ListEntrySelectItemView()
        {
            var mainGrid = new Grid()
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            // One row 50 units high; the columns are 130 units for the label, the remaining width
            // for the entry, and 40 units for the icon.
            mainGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{Height = new GridLength(50)},
            };

            mainGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition{Width = new GridLength(130)},
                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition{Width = new GridLength(40)},
            };


            var labelLayout = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#ebebea"),
                Padding = new Thickness(10)
            };
            var label = new Label()
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = "Roboto-Regular",
                FontSize = 12
            };
            // The source is the view itself, not its BindingContext, so the label follows whatever
            // a consumer binds to LabelText.
            label.SetBinding(Label.TextProperty, new Binding("LabelText", source: this));
            label.Effects.Add(new CustomFontEffect());

            labelLayout.Children.Add(label);

            mainGrid.Children.Add(labelLayout, 0, 0);

            _entryLayout = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10)
            };

            _entry = new Entry
            {
                FontFamily = "Roboto-Regular",
                FontSize = 12
            };
            // Entry.Text binds two-way by default, so typing writes into EntryText. It reaches the
            // consumer's source only if that binding is TwoWay, because EntryTextProperty is
            // created with the default OneWay mode.
            _entry.SetBinding(Entry.TextProperty, new Binding("EntryText", source: this));
            _entry.Effects.Add(new NoBorderEntryEffect());
            _entry.Effects.Add(new CustomFontEffect());
            _entryLayout.Children.Add(_entry);

            mainGrid.Children.Add(_entryLayout, 1, 0);

            var imageLayout = new Grid()
            {
                BackgroundColor = Color.White
            };

            _image = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            _image.SetBinding(Image.SourceProperty, new Binding("ImageSource", source: this));

            // The recognizer sits on the image only, so taps on the empty part of the icon cell do
            // nothing.
            var tap = new TapGestureRecognizer();
            tap.Tapped += ImageTapped;

            _image.GestureRecognizers.Add(tap);

            imageLayout.Children.Add(_image);

            mainGrid.Children.Add(imageLayout, 2, 0);

            Content = mainGrid;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Runs only when IsValid changes; the default of true is never applied here, so until
            // then the entry keeps the white cell from the constructor and its default text
            // colour.
            if (propertyName == IsValidProperty.PropertyName)
            {
                _entryLayout.BackgroundColor = IsValid ? Color.White : Color.Red;
                _entry.TextColor = IsValid ? Color.Black : Color.White;
            }
        }

        /// <summary>
        /// async void lets the fade be awaited inside an event handler; the event and the command
        /// both run before the animation starts.
        /// </summary>
        private async void ImageTapped(object sender, EventArgs e)
        {
            if (Tapped != null)
            {
                // The event fires first, with this view as sender.
                Tapped(this, new EventArgs());
            }

            // The command receives a null parameter; when CanExecute is false it is skipped, but
            // the fade still plays.
            if (TappedCommand != null && TappedCommand.CanExecute(null))
            {
                TappedCommand.Execute(null);
            }

            // Dims to 0.2 opacity over 100 ms, then returns to full opacity over another 100 ms,
            // 200 ms in all.
            await _image.FadeTo(0.2, 100, Easing.Linear);
            await _image.FadeTo(1.0, 100, Easing.Linear);
        }

        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create("LabelText", typeof (string), typeof (ListEntrySelectItemView), string.Empty);

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public static readonly BindableProperty EntryTextProperty =
            BindableProperty.Create("EntryText", typeof (string), typeof (ListEntrySelectItemView), string.Empty);

        public string EntryText
        {
            get { return (string)GetValue(EntryTextProperty); }
            set { SetValue(EntryTextProperty, value); }
        }

        public static readonly BindableProperty IsValidProperty = 
            BindableProperty.Create("IsValid", typeof (bool), typeof (ListEntrySelectItemView), true);

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }
        
        /// <summary>
        /// The default null leaves the icon cell empty and gives nothing to tap.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create("ImageSource", typeof (ImageSource), typeof (ListEntrySelectItemView), null);

        /// <summary>
        /// Lets XAML set the image from a plain string such as a file name.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create("TappedCommand", typeof (ICommand), typeof (ListEntrySelectItemView), null);

        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        private StackLayout _entryLayout;

        private Entry _entry;

        private Image _image;

        /// <summary>
        /// Raised on each image tap before TappedCommand runs.
        /// </summary>
        public event EventHandler<EventArgs> Tapped;
    }
}
