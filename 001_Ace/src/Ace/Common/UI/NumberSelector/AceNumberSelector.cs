/*
 * Builds a horizontally scrolling row with a caption followed by a grid of tappable number labels,
 * one 50-unit column per integer from MinValue to MaxValue inclusive. The grid is rebuilt whenever
 * the binding context, Height, MinValue or MaxValue change, while a Value change only recolors the
 * existing labels. A tap sets Value, raises NumberTapped, then runs NumberTappedCommand.
 */
using System;
using System.Windows.Input;
using Ace.Common.Effects;
using Xamarin.Forms;

namespace Ace.Common.NumberSelector
{
    public class AceNumberSelector : ContentView
    {
        /// <summary>
        /// Holds only the number labels, one per column, which is why the recolor loop can cast
        /// every child to Label.
        /// </summary>
        private readonly Grid _container;

        public AceNumberSelector()
        {
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            var labelView = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = "Roboto-Regular",
                FontSize = 12.0,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // The bindings use source: this, so the caption follows this control's own properties
            // rather than its BindingContext.
            labelView.SetBinding(Label.TextProperty, new Binding("LabelText", source: this));
            labelView.SetBinding(WidthRequestProperty, new Binding("LabelWidth", source: this));
            labelView.Effects.Add(new CustomFontEffect());

            stackLayout.Children.Add(labelView);

            _container = new Grid
            {
                ColumnSpacing = 3.0,
                RowSpacing = 0.0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            stackLayout.Children.Add(_container);

            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                Content = stackLayout
            };
            Content = scrollView;

            // With the defaults 0 and 9 this first build creates ten columns.
            CreateNumberButtons();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            CreateNumberButtons();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == "Height")
            {
                CreateNumberButtons();
            }

            // Value is clamped before the rebuild. For example, with Value 0, setting MinValue to
            // 3 makes Value 3, which recolors the old labels first through the nested property
            // change. If MinValue ends above MaxValue the build loops run zero times and the grid
            // is empty.
            if (propertyName == MinValueProperty.PropertyName)
            {
                if (Value < MinValue)
                    Value = MinValue;

                CreateNumberButtons();
            }

            if (propertyName == MaxValueProperty.PropertyName)
            {
                if (Value > MaxValue)
                    Value = MaxValue;

                CreateNumberButtons();
            }

            // The count guard skips recoloring while no labels exist.
            if (propertyName == ValueProperty.PropertyName
                && _container.Children.Count > 0)
            {
                for (var index = 0; index < _container.Children.Count; index++)
                {
                    var view = _container.Children[index] as Label;
                    // The selected number gets a blue background with white text, and the others
                    // the reverse. Matching is by comparing the label's text with
                    // Value.ToString().
                    view.BackgroundColor = view.Text == Value.ToString() ? Color.FromHex("#1796d3") : Color.White;
                    view.TextColor = view.Text == Value.ToString() ? Color.White : Color.FromHex("#1796d3");
                }
            }

            // The base call comes last, so PropertyChanged listeners see the already clamped and
            // rebuilt state.
            base.OnPropertyChanged(propertyName);
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public double LabelWidth
        {
            get { return (double)GetValue(LabelWidthProperty); }
            set { SetValue(LabelWidthProperty, value); }
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public ICommand NumberTappedCommand
        {
            get { return (ICommand)GetValue(NumberTappedCommandProperty); }
            set { SetValue(NumberTappedCommandProperty, value); }
        }

        public event EventHandler<EventArgs<int>> NumberTapped;

        /// <summary>
        /// Throws away all labels and rebuilds the grid from scratch. For example, MinValue 2 and
        /// MaxValue 5 give four columns, 4 × 50 plus 3 gaps × 3 = 209 units wide, inside the
        /// horizontal scroll view.
        /// </summary>
        private void CreateNumberButtons()
        {
            // Clear old children from container
            _container.Children.Clear();

            // Add Rows to container
            _container.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                }
            };

            // Add Columns to container
            var columnDefinitionCollection = new ColumnDefinitionCollection();
            // This loop and the label loop below cover the same range, so the column count always
            // equals the label count.
            for (var number = MinValue; number <= MaxValue; number++)
            {
                columnDefinitionCollection.Add(new ColumnDefinition
                {
                    Width = new GridLength(50, GridUnitType.Absolute)
                });
            }
            _container.ColumnDefinitions = columnDefinitionCollection;

            // Add labels to Columns in Row
            var column = 0;
            for (var number = MinValue; number <= MaxValue; number++)
            {
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = "Roboto-Light",
                    FontSize = 12.0,
                    Text = number.ToString(),
                    BackgroundColor = number.ToString() == Value.ToString() ? Color.FromHex("#1796d3") : Color.White,
                    TextColor = number.ToString() == Value.ToString() ? Color.White : Color.FromHex("#1796d3")
                };

                label.Effects.Add(new CustomFontEffect());

                var tapGestureRecognizer = new TapGestureRecognizer();
                // Every label gets its own recognizer wired to the one shared handler, which reads
                // the number back from the label's text.
                tapGestureRecognizer.Tapped += NumberTappedHandler;
                label.GestureRecognizers.Add(tapGestureRecognizer);

                // Places the label in column "column", row 0; column advances in step with number,
                // so 0 holds MinValue.
                _container.Children.Add(label, column, 0);
                column++;
            }
        }

        /// <summary>
        /// Ignores any sender that is not a Label. Otherwise Value is set first, so the recolor and
        /// the TwoWay binding update happen before the event and the command fire.
        /// </summary>
        void NumberTappedHandler(object sender, EventArgs e)
        {
            Label label = null;
            var labelSender = sender as Label;
            if (labelSender != null)
            {
                label = labelSender;
                Value = Convert.ToInt32(label.Text);
            }
            else
            {
                return;
            }

            // Event
            if (NumberTapped != null)
            {
                // Event subscribers run before the command.
                NumberTapped(this, new EventArgs<int>(Value));
            }

            // ICommand for MVVM
            if (NumberTappedCommand != null
                && NumberTappedCommand.CanExecute(Value))
            {
                NumberTappedCommand.Execute(Value);
            }
            else if (NumberTappedCommand != null
                && NumberTappedCommand.CanExecute(null))
            {
                NumberTappedCommand.Execute(null);
            }
        }

        /// <summary>
        /// All bindable properties default to TwoWay and have no validation callbacks; range
        /// clamping happens only in OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(
                propertyName: "LabelText",
                returnType: typeof(string),
                declaringType: typeof(AceNumberSelector),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty LabelWidthProperty =
            BindableProperty.Create(
                propertyName: "LabelWidth",
                returnType: typeof(double),
                declaringType: typeof(AceNumberSelector),
                defaultValue: 50.0,
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
                propertyName: "Value",
                returnType: typeof(int),
                declaringType: typeof(AceNumberSelector),
                defaultValue: 0,
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty MinValueProperty =
            BindableProperty.Create(
                propertyName: "MinValue",
                returnType: typeof(int),
                declaringType: typeof(AceNumberSelector),
                defaultValue: 0,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The MinValue default of 0 and the MaxValue default of 9 give a ten-number row when
        /// neither is set.
        /// </summary>
        public static readonly BindableProperty MaxValueProperty =
            BindableProperty.Create(
                propertyName: "MaxValue",
                returnType: typeof(int),
                declaringType: typeof(AceNumberSelector),
                defaultValue: 9,
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty NumberTappedCommandProperty =
            BindableProperty.Create(
                propertyName: "NumberTappedCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(AceNumberSelector),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);
    }
}
