/*
 * Builds a form row whose right side is a strip of equal-width buttons, one per entry in a
 * comma-separated Values string, acting as a single-choice selector. Setting Values parses the
 * list and rebuilds the buttons through AddButtons. Setting SelectedValue, from code or from a
 * button click, repaints them through SetButtonStates so buttons whose text matches are
 * highlighted. Both paths pull SelectedValue back to the first value when it is blank or not in
 * the list, and that assignment re-enters OnPropertyChanged before the outer call finishes.
 */
using System;
using System.Collections.Generic;
using Ace.Common.Effects;
using Xamarin.Forms;

namespace Ace.Common.Views
{
    public class ListSegmentedButtonsView : ContentView
    {
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(nameof(LabelText), typeof(string), typeof(ListSegmentedButtonsView), string.Empty);
        /// <summary>
        /// Values holds the choices as one comma-separated string, for example "Low, Medium, High",
        /// and SelectedValue holds the text of the chosen button.
        /// </summary>
        public static readonly BindableProperty ValuesProperty = BindableProperty.Create(nameof(Values), typeof(string), typeof(ListSegmentedButtonsView), string.Empty);
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue), typeof(string), typeof(ListSegmentedButtonsView), string.Empty);

        /// <summary>
        /// Parsed, trimmed copy of Values. It stays null until Values is first set, and the
        /// SelectedValue handler checks this before defaulting.
        /// </summary>
        private List<string> _values;
        private StackLayout _segmentedButtonsLayout;
        /// <summary>
        /// Replaced with a fresh grid on every rebuild. SetButtonStates uses it to find the current
        /// buttons and returns early while it is still null.
        /// </summary>
        private Grid _segmentedButtonsGrid;

        public ListSegmentedButtonsView()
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
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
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
                        (_segmentedButtonsLayout = new StackLayout()
                        {
                            BackgroundColor=Color.White
                        }),1,0
                    }
                }
            };

            Content = mainGrid;
            Label = label;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == ValuesProperty.PropertyName)
            {
                // A new list replaces the old one each time, so choices from a previous Values
                // string never carry over.
                _values = new List<string>();

                // Null gives no values, but an empty string splits into one empty entry and so
                // yields a single blank button. "Low, Medium ,High" becomes Low, Medium and High
                // after trimming.
                foreach (var value in Values?.Split(',') ?? new string[0])
                {
                    _values.Add(value.Trim());
                }

                AddButtons();
            }
            if(propertyName == SelectedValueProperty.PropertyName)
            {
                // A blank selection falls back to the first choice once choices exist. That
                // assignment raises this handler again, so SetButtonStates runs for the new value
                // and then once more below.
                if (string.IsNullOrWhiteSpace(SelectedValue) && _values != null && _values.Count > 0)
                {
                    SelectedValue = _values[0];
                }
                SetButtonStates();
            }
        }

        /// <summary>
        /// Points at the label built in the constructor; assigning another Label here does not
        /// change what the row displays.
        /// </summary>
        public Label Label { get; set; }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public string Values
        {
            get { return (string)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        private void AddButtons()
        {
            // Old buttons are removed first, so an empty list leaves the right cell blank.
            _segmentedButtonsLayout.Children.Clear();

            if (_values == null || _values.Count == 0)
            {
                return;
            }

            // The selection is corrected before any buttons are created, so the initial colours
            // below are right. The assignment also triggers SetButtonStates, which at that moment
            // still sees the previous grid or none.
            if (!_values.Contains(SelectedValue))
            {
                SelectedValue = _values[0];
            }

            _segmentedButtonsGrid = new Grid()
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition(){ Height = new GridLength(50, GridUnitType.Absolute)}
                }
            };

            var segmentedButtonsColumnDefinitions = new ColumnDefinitionCollection();

            // Each choice gets one star column, so with three choices each button takes a third of
            // the width.
            for (int i = 0; i < _values.Count; i++)
            {
                segmentedButtonsColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
            }

            _segmentedButtonsGrid.ColumnDefinitions = segmentedButtonsColumnDefinitions;
            _segmentedButtonsLayout.Children.Add(_segmentedButtonsGrid);

            for (int i = 0; i < _values.Count; i++)
            {
                var button = new Button()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BorderRadius = 0,
                    Text = _values[i],
                    FontSize = 12
                };

                // Colours are set once here to match SelectedValue. Later changes go through
                // SetButtonStates, which applies the same two colour schemes.
                if (_values[i] == SelectedValue)
                {
                    button.BackgroundColor = Color.FromHex("#1796d3");
                    button.TextColor = Color.White;
                }
                else
                {
                    button.BackgroundColor = Color.White;
                    button.TextColor = Color.FromHex("#1796d3");
                }

                button.Clicked += Button_Clicked;

                _segmentedButtonsGrid.Children.Add(button, i, 0);
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Only Button senders are handled. The button's text is the value, so the selection is
            // the displayed string itself.
            if (sender is Button)
            {
                var button = (Button)sender;

                SelectedValue = button.Text;

                // Setting a value equal to the current one raises no property change, so this
                // direct call still repaints when the already selected button is tapped.
                SetButtonStates();
            }
        }

        private void SetButtonStates()
        {
            if (_segmentedButtonsGrid == null)
            {
                return;
            }

            for (int i = 0; i < _segmentedButtonsGrid.Children.Count; i++)
            {
                // The cast holds because AddButtons puts only buttons into this grid. If Values
                // contains duplicate texts, all of those buttons are highlighted together.
                Button button = (Button)_segmentedButtonsGrid.Children[i];

                if (button.Text == SelectedValue)
                {
                    button.BackgroundColor = Color.FromHex("#1796d3");
                    button.TextColor = Color.White;
                }
                else
                {
                    button.BackgroundColor = Color.White;
                    button.TextColor = Color.FromHex("#1796d3");
                }
            }
        }
    }
}
