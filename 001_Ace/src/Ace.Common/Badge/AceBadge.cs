/*
 * Shows short text inside a round colored badge: a rounded box fills the layout and a centered
 * label sits on top of it. The box's corner radius follows HeightRequest through a halving
 * converter. The badge's width follows the length of Text through another converter, and the badge
 * hides itself when Text is null or empty. Text, color and font properties set on the badge reach
 * the label and box through one-way bindings whose source is the badge itself.
 */
using System;
using System.Globalization;
using Ace.Common.Effects;
using Ace.Common.RoundedBox;
using Xamarin.Forms;

namespace Ace.Common.Badge
{
	public class AceBadge : AbsoluteLayout
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(AceBadge), string.Empty, BindingMode.OneWay);
        public static readonly BindableProperty BoxColorProperty = BindableProperty.Create(nameof(BoxColor), typeof(Color), typeof(AceBadge), Color.Default, BindingMode.OneWay);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(AceBadge), Color.Default, BindingMode.OneWay);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(AceBadge), string.Empty, BindingMode.OneWay);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(AceBadge), 12.0, BindingMode.OneWay);
		protected RoundedBox.RoundedBox Box;
        protected Label Label;

        public AceBadge()
        {
            VerticalOptions = LayoutOptions.Start;
            HorizontalOptions = LayoutOptions.Start;

            // This runs before any object initializer, so it only squares the values present at
            // construction. Later changes to either request are not squared here.
            if(WidthRequest > HeightRequest)
                HeightRequest = WidthRequest;
            else
                WidthRequest = HeightRequest;

            //Box
            Box = new RoundedBox.RoundedBox { CornerRadius = HeightRequest / 2 };
            // The radius is half the height, so HeightRequest 20 gives radius 10, which makes a
            // circle when width equals height. A negative height, such as the unset -1, clamps to
            // 0.
            Box.SetBinding(RoundedBox.RoundedBox.CornerRadiusProperty, new Binding(nameof(HeightRequest), mode: BindingMode.OneWay, converter: new BadgeWidthConverter(), source: this));
            Box.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(BoxColor), source: this));
            // Proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All stretch the box over the
            // whole badge.
            Children.Add(Box, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            //Label
            Label = new Label { TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontSize = 12 };
            Label.SetBinding(Label.FontFamilyProperty, new Binding(nameof(FontFamily), source: this));
            Label.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: this));
            Label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            Label.SetBinding(Label.TextProperty, new Binding(nameof(Text), mode: BindingMode.OneWay, source: this));
            Label.Effects.Add(new CustomFontEffect());

            // The label also fills the whole badge. It is added after the box, so it is drawn on
            // top of it.
            Children.Add(Label, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            //self
            SetBinding(WidthRequestProperty, new Binding(nameof(Text), mode: BindingMode.OneWay, converter:new BadgeAutoWidthConverter(() => HeightRequest), source:this));
            // Null or empty Text makes the whole badge invisible instead of showing an empty
            // circle.
            SetBinding(IsVisibleProperty, new Binding(nameof(Text), mode: BindingMode.OneWay, converter: new BadgeVisibleValueConverter(), source: this));

            // These are set after the bindings, so they replace the Default colors that the
            // bindings first pushed into the box and label.
            BoxColor = Color.Red;
            TextColor = Color.White;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color BoxColor
        {
            get { return (Color)GetValue(BoxColorProperty); }
            set { SetValue(BoxColorProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        class BadgeVisibleValueConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Both null and "" map to false; any other string maps to true.
                return !string.IsNullOrEmpty((string) value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        class BadgeWidthConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A value that is not a double, or a negative height, yields 0. Otherwise the
                // value is halved.
                if (value is double)
                {
                    double width = (double)value;
                    if (width < 0)
                        return 0;

                    return width/2;
                }
                else
                {
                    return 0;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        class BadgeAutoWidthConverter : IValueConverter
        {
            private Func<double> _baseWidth;
            /// <summary>
            /// Each character after the first adds a third of the base width.
            /// </summary>
            private const double _widthRatio = 0.33;

            public BadgeAutoWidthConverter(Func<double> baseWidth)
            {
                _baseWidth = baseWidth;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                string text = (string) value;
                double baseWidth = _baseWidth();
                // Single-character, empty or null text, or a non-positive base, returns the base
                // width unchanged.
                if(!string.IsNullOrEmpty(text) && text.Length > 1 && baseWidth > 0)
                    return baseWidth + _widthRatio*(text.Length-1)*baseWidth;

                return baseWidth;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
	}
}
