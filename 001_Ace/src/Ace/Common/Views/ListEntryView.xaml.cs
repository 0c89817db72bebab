/*
 * Builds a single fixed-height form row: a 130-unit grey label cell on the left and a white text
 * entry filling the rest, both styled with the custom font effect. LabelText and EntryText are
 * bound straight into the label and entry. IsValid and IsEnabled are applied to the entry side by
 * hand in OnPropertyChanged, which recolours the entry cell when validation fails.
 */
using Ace.Common.Effects;
using Xamarin.Forms;

namespace Ace.Common.Views
{
    public class ListEntryView : ContentView
    {
        /// <summary>
        /// All three properties are bindable. IsValid defaults to true, which matches the white
        /// cell and default text colour the constructor sets up, since no change event fires for a
        /// default value.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(nameof(LabelText), typeof(string), typeof(ListEntryView), string.Empty);
        public static readonly BindableProperty EntryTextProperty = BindableProperty.Create(nameof(EntryText), typeof(string), typeof(ListEntryView), string.Empty);
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(ListEntryView), true);

        /// <summary>
        /// Kept as a field so OnPropertyChanged can recolour this cell and toggle the entry after
        /// construction.
        /// </summary>
        private readonly StackLayout _entryLayout;
        private readonly Entry _entry;

        public ListEntryView()
        {
            var label = new Label()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = "Roboto-Regular",
                FontSize = 12
            };
            // Binding with source: this ties the label to this view's own LabelText rather than to
            // the inherited BindingContext, so a page can bind LabelText from its view model in
            // the usual way.
            label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));
            label.Effects.Add(new CustomFontEffect());

            _entry = new Entry()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = "Roboto-Regular",
                FontSize = 12
            };
            // This is the same self-sourced binding. Entry's Text binds two-way by default, so
            // what the user types flows back into EntryText and on to whatever EntryText is bound
            // to.
            _entry.SetBinding(Entry.TextProperty, new Binding(nameof(EntryText), source: this));
            _entry.Effects.Add(new NoBorderEntryEffect());
            _entry.Effects.Add(new CustomFontEffect());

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
                        _entryLayout = new StackLayout()
                        {
                            BackgroundColor=Color.White,
                            Padding = new Thickness(10),
                            Children =
                            {
                                _entry
                            }
                        },1,0
                    }
                }
            };

            Content = mainGrid;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Reacts only when IsValid changes: false gives a red cell with white text, and true
            // restores a white cell with black text.
            if (propertyName == IsValidProperty.PropertyName)
            {
                _entryLayout.BackgroundColor = IsValid ? Color.White : Color.Red;
                _entry.TextColor = IsValid ? Color.Black : Color.White;
            }
            // IsEnabled on this ContentView is copied to the inner Entry, so the entry's own
            // enabled state follows the row's.
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                _entry.IsEnabled = IsEnabled;
            }
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public string EntryText
        {
            get { return (string)GetValue(EntryTextProperty); }
            set { SetValue(EntryTextProperty, value); }
        }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        /// <summary>
        /// Returns the same Entry instance the row displays, so callers reach its events and
        /// properties directly.
        /// </summary>
        public Entry Entry
        {
            get { return _entry; }
        }
    }
}
