/*
 * Shows a row with a grey caption, a white info cell, and a 40-unit cell holding a bindable image
 * that acts as a button. Tapping that cell raises the Tapped event, then runs TappedCommand if it
 * reports it can execute. It then dims the image to 20% opacity and back over two 100 ms steps as
 * feedback. The caption, info text, image and command are all bindable properties; the inner
 * controls bind to them with this view as the source.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Ace.Common.Effects;
using Ace.Common.Testing;
using System;

namespace Ace.Common.Views
{
    public class ListSelectItemView : ContentView
    {
        private Image _image;

        public ListSelectItemView()
        {
            Grid grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };

            grid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = new GridLength(50) }
            };

            // The third column is fixed at 40 units and holds the tap image.
            grid.ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition { Width = new GridLength(130) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(40) }
            };

            StackLayout stackLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#ebebea"),
                Padding = new Thickness(10)
            };

            Label label = new Label { VerticalTextAlignment = TextAlignment.Center };
            label.VerticalOptions = LayoutOptions.FillAndExpand;
            label.FontFamily = "Roboto-Regular";
            label.FontSize = 12;
            label.SetBinding(Label.TextProperty, new Binding("LabelText", BindingMode.Default, null, null, null, this));
            label.Effects.Add(new CustomFontEffect());
            stackLayout.Children.Add(label);
            grid.Children.Add(stackLayout, 0, 0);

            StackLayout infoStackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
            };

            Label infoLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = "Roboto-Regular",
                FontSize = 12
            };
            infoLabel.VerticalOptions = LayoutOptions.FillAndExpand;
            infoLabel.SetBinding(Label.TextProperty, new Binding("InfoText", BindingMode.Default, null, null, null, this));
            infoLabel.Effects.Add(new CustomFontEffect());
            infoStackLayout.Children.Add(infoLabel);
            grid.Children.Add(infoStackLayout, 1, 0);

            Grid imageGrid = new Grid
            {
                BackgroundColor = Color.White,
            };

            _image = new Image 
            { 
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center 
            };
            // The image binds to ImageSource on this view. While that is null, the cell shows
            // plain white but its tap recognizer is still attached.
            _image.SetBinding(Image.SourceProperty, new Binding("ImageSource", BindingMode.Default, null, null, null, this));
            _image.AutomationId = AutomationIds.VisualElement.ListSelectItemViewButton;
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += ImageTapped;

            // The recognizer is on imageGrid, so the whole 40-by-50 cell responds to taps, not
            // only the image pixels.
            imageGrid.GestureRecognizers.Add(tgr);
            imageGrid.Children.Add(_image);

            grid.Children.Add(imageGrid, 2, 0);

            Content = grid;
        }

        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create("LabelText", typeof(string), typeof(ListSelectItemView), string.Empty);

        public string LabelText
        {
            get
            {
                return (string)GetValue(LabelTextProperty);
            }
            set
            {
                SetValue(LabelTextProperty, value);
            }
        }

        public static readonly BindableProperty InfoTextProperty = BindableProperty.Create("InfoText", typeof(string), typeof(ListSelectItemView), string.Empty);

        public string InfoText
        {
            get
            {
                return (string)GetValue(InfoTextProperty);
            }
            set
            {
                SetValue(InfoTextProperty, value);
            }
        }

        /// <summary>
        /// The type converter lets XAML set this property from a string, such as a file name.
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

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create("ImageSource", typeof(ImageSource), typeof(ListSelectItemView), null);

        public ICommand TappedCommand
        {
            get
            {
                return (ICommand)GetValue(TappedCommandProperty);
            }
            set
            {
                SetValue(TappedCommandProperty, value);
            }
        }

        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create("TappedCommand", typeof(ICommand), typeof(ListSelectItemView), null);

        /// <summary>
        /// This event is raised on each tap, before TappedCommand is considered.
        /// </summary>
        public event EventHandler<EventArgs> Tapped;

        /// <summary>
        /// This is async void because it is an event handler. The event and the command run
        /// synchronously before the first await, so their effects happen before the fade begins.
        /// The command always receives a null parameter. If CanExecute(null) returns false, the
        /// command is skipped, but the event still fires and the fade still plays.
        /// </summary>
        private async void ImageTapped(object sender, EventArgs e)
        {
            if (Tapped != null)
                Tapped(this, new EventArgs());
            if (TappedCommand != null && TappedCommand.CanExecute(null))
                TappedCommand.Execute(null);
            // The image fades linearly to 0.20 opacity in 100 ms, then back to full opacity in
            // another 100 ms.
            await _image.FadeTo(0.20, 100, Easing.Linear);
            await _image.FadeTo(1, 100, Easing.Linear);
        }
    }
}
