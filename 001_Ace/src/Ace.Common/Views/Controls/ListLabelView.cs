/*
 * Builds a read-only row, 50 units high, with a grey caption cell 130 units wide on the left and a
 * white cell filling the rest of the width on the right. Two bindable string properties, LabelText
 * and InfoText, feed the two labels. Each label binds with the view itself as its source, so
 * setting a property directly or through a page binding updates the matching label. Both labels
 * share the same font settings and CustomFontEffect.
 */
using Xamarin.Forms;
using Ace.Common.Effects;
using Ace.Common.Testing;

namespace Ace.Common.Views
{
    public class ListLabelView : ContentView
    {
        public ListLabelView()
        {
            // Zero spacing lets the grey and white cell backgrounds meet with no gap.
            Grid grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };

            grid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = new GridLength(50) }
            };

            // The fixed 130-unit first column keeps captions aligned when several of these rows
            // are stacked; the star column takes whatever width remains.
            grid.ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition { Width = new GridLength(130) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            };

            StackLayout stackLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#ebebea"),
                Padding = new Thickness(10)
            };

            Label label = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center, 
                FontFamily = "Roboto-Regular",
                FontSize = 12
            };

            // The binding source is this view, not its BindingContext, so the label follows this
            // control's own LabelText even when the page sets a different BindingContext.
            label.SetBinding(Label.TextProperty, new Binding("LabelText", BindingMode.Default, null, null, null, this));
            label.Effects.Add(new CustomFontEffect());
            stackLayout.Children.Add(label);
            // Column 0, row 0 is the caption cell.
            grid.Children.Add(stackLayout, 0, 0);

            StackLayout infoStackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10)
            };

            Label infoLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = "Roboto-Regular",
                FontSize = 12
            };

            // The path "InfoText" must match the name registered for InfoTextProperty, or the
            // label stays empty.
            infoLabel.SetBinding(Label.TextProperty, new Binding("InfoText", BindingMode.Default, null, null, null, this));
            infoLabel.Effects.Add(new CustomFontEffect());
            infoStackLayout.Children.Add(infoLabel);
            // Column 1, row 0 is the value cell.
            grid.Children.Add(infoStackLayout, 1, 0);

            Content = grid;
        }

        /// <summary>
        /// The default is an empty string, so an unset caption shows nothing rather than null.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create("LabelText", typeof(string), typeof(ListLabelView), string.Empty);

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

        public static readonly BindableProperty InfoTextProperty = BindableProperty.Create("InfoText", typeof(string), typeof(ListLabelView), string.Empty);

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
    }
}
