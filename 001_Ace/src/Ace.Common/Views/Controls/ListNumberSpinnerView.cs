/*
 * Shows an integer stepper row: a grey caption, a minus button, the current Value centred, and a
 * plus button. Tapping minus or plus changes Value by one and then pulls it back into the
 * MinValue..MaxValue range. OnPropertyChanged also clamps Value when either bound changes, so
 * narrowing the range moves a value that now falls outside it. A Value assigned directly is not
 * clamped. The centre label binds to Value on the view itself, so each change shows at once.
 */
using Xamarin.Forms;
using Ace.Common.Effects;
using Ace.Common.Testing;
using System;

namespace Ace.Common.Views
{
    public class ListNumberSpinnerView : ContentView
    {
        private Label _valueLabel;
        private Image _plusImage;
        private Image _minusImage;

        public ListNumberSpinnerView()
        {
            Grid grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };

            grid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = new GridLength(50) }
            };

            // The visual order is caption, minus, value, plus. The three star columns split the
            // width left after the 130-unit caption equally, since each has weight 3.
            grid.ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition { Width = new GridLength(130) },
                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
            };

            // A Thickness of (10, 15) gives 10 units of horizontal padding and 15 of vertical
            // padding.
            StackLayout stackLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#ebebea"),
                Padding = new Thickness(10,15)
            };

            Label label = new Label();
            label.VerticalOptions = LayoutOptions.FillAndExpand;
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            label.VerticalTextAlignment = TextAlignment.Center;
            label.FontFamily = "Roboto-Regular";
            label.FontSize = 12;
            label.SetBinding(Label.TextProperty, new Binding("LabelText", BindingMode.Default, null, null, null, this));
            label.Effects.Add(new CustomFontEffect());
            stackLayout.Children.Add(label);
            grid.Children.Add(stackLayout, 0, 0);

            StackLayout valueStackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
            };

            _valueLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = "Roboto-Regular",
                FontSize = 18
            };
            // The AutomationIds give UI tests fixed handles on the number and on both buttons.
            _valueLabel.AutomationId = AutomationIds.VisualElement.Number;
            // This binds to the int Value on this view, and the label shows its text form, so a
            // Value of 7 displays "7".
            _valueLabel.SetBinding(Label.TextProperty, new Binding("Value", BindingMode.Default, null, null, null, this));
            _valueLabel.Effects.Add(new CustomFontEffect());
            valueStackLayout.Children.Add(_valueLabel);

            // The value goes in column 2, between minus (column 1) and plus (column 3), even
            // though it is built before them.
            grid.Children.Add(valueStackLayout, 2, 0);

            Grid minusGrid = new Grid
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // The recognizer sits on the whole cell grid, not just the image, so a tap anywhere in
            // column 1 decrements.
            TapGestureRecognizer minus = new TapGestureRecognizer();
            minus.Tapped += MinusImageTapped;
            minusGrid.GestureRecognizers.Add(minus);

            _minusImage = new Image { Source = "minus_filled48.png" , 
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            _minusImage.AutomationId = AutomationIds.VisualElement.NegativeButton;
            minusGrid.Children.Add(_minusImage);
            grid.Children.Add(minusGrid, 1, 0);


            Grid plusGrid = new Grid
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // The recognizer covers the whole plus cell in column 3.
            TapGestureRecognizer plus = new TapGestureRecognizer();
            plus.Tapped += PlusImageTapped;
            plusGrid.GestureRecognizers.Add(plus);

            _plusImage = new Image { Source = "plus_filled48.png" , 
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            _plusImage.AutomationId = AutomationIds.VisualElement.PositiveButton;
            plusGrid.Children.Add(_plusImage);
            grid.Children.Add(plusGrid, 3, 0);

            Content = grid;
        }

        /// <summary>
        /// This runs after every bindable property change. It calls base first so normal change
        /// notification still happens. It acts only when MinValue or MaxValue itself changed. For
        /// example, with Value 50, setting MaxValue to 20 sets Value to 20. That assignment
        /// re-enters this method with "Value", which matches neither branch.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged (propertyName);
            if (propertyName == MinValueProperty.PropertyName && Value < MinValue) {
                Value = MinValue;
            }
            if (propertyName == MaxValueProperty.PropertyName && Value > MaxValue) {
                Value = MaxValue;
            }
        }

        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create("LabelText", typeof(string), typeof(ListNumberSpinnerView), string.Empty);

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

        /// <summary>
        /// The default of 0 equals the default MinValue, so a new spinner starts at its lower
        /// bound.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(int), typeof(ListNumberSpinnerView), 0);

        public int Value
        {
            get
            {
                return (int)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public static readonly BindableProperty MinValueProperty = BindableProperty.Create("MinValue", typeof(int), typeof(ListNumberSpinnerView), 0);

        public int MinValue
        {
            get
            {
                return (int)GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
            }
        }

        /// <summary>
        /// With these defaults the range is 0 to 99.
        /// </summary>
        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create("MaxValue", typeof(int), typeof(ListNumberSpinnerView), 99);

        public int MaxValue
        {
            get
            {
                return (int)GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }

        /// <summary>
        /// The value is decremented first and then clamped. At Value 0 with MinValue 0, a tap sets
        /// -1 and then 0, so observers of Value briefly see -1 and get two change notifications.
        /// </summary>
        private void MinusImageTapped(object sender, EventArgs e)
        {
            Value--;
            if (Value < MinValue)
                Value = MinValue;
        }

        /// <summary>
        /// This works the same way upward: at Value 99 with MaxValue 99, a tap sets 100 and then
        /// back to 99.
        /// </summary>
        private void PlusImageTapped(object sender, EventArgs e)
        {
            Value++;
            if (Value > MaxValue)
                Value = MaxValue;
        }
    }
}
