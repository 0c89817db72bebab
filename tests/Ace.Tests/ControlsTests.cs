/*
 * Tests for the app's Xamarin.Forms controls and its validation type, run without a device. Small
 * helpers reach into each control's visual tree to find its buttons or number labels and fire
 * clicks or taps the way a user would. The assertions then read back the selected value, the
 * raised event, the executed command and the background colours. A selected item is expected in
 * the Selected colour and every other item in white.
 */
using System.Collections.Generic;
using System.Linq;
using Ace.Common.NumberSelector;
using Ace.Common.Validation;
using Ace.Common.ValueConverter;
using Ace.Common.Views;
using Xamarin.Forms;
using Xunit;

namespace Ace.Tests
{
    // The app's own controls where they hold logic (they build themselves in code).
    public class ControlsTests
    {
        /// <summary>
        /// The highlight colour the controls are expected to paint on the selected item.
        /// </summary>
        static readonly Color Selected = Color.FromHex("#1796d3");

        /// <summary>
        /// Searches the descendants again on each call, so a rebuild of the buttons shows up in the
        /// next read, and the order found is expected to follow the order of Values.
        /// </summary>
        static List<Button> Buttons(ListSegmentedButtonsView view) =>
            view.Descendants().OfType<Button>().ToList();

        /// <summary>
        /// Depends on the exact layout: a ScrollView holding a StackLayout whose second child is
        /// the Grid of numbers. Any other structure makes a cast throw InvalidCastException, and so
        /// does a Grid child that is not a Label.
        /// </summary>
        static List<Label> Numbers(AceNumberSelector selector) =>
            ((Grid)((StackLayout)((ScrollView)selector.Content).Content).Children[1]).Children.Cast<Label>().ToList();

        /// <summary>
        /// Single() throws unless the view has exactly one tap recognizer; SendTapped then runs its
        /// handler as a real tap would.
        /// </summary>
        static void Tap(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view);

        [Fact]
        public void SegmentedButtons_OneButtonPerValue_FirstSelected_ClickSelects()
        {
            // Values is one comma-separated string, and the space after the comma is trimmed, as
            // the expected texts show.
            var view = new ListSegmentedButtonsView { Values = "Indoor, Outdoor" };

            Assert.Equal(new[] { "Indoor", "Outdoor" }, Buttons(view).Select(x => x.Text));
            // No SelectedValue was set, so the first value is selected.
            Assert.Equal("Indoor", view.SelectedValue);

            Buttons(view)[1].SendClicked();

            Assert.Equal("Outdoor", view.SelectedValue);
            // Only the clicked button takes the Selected colour, and the first one goes back to
            // white.
            Assert.Equal(new[] { Color.White, Selected }, Buttons(view).Select(x => x.BackgroundColor));
        }

        [Fact]
        public void SegmentedButtons_SelectingNothing_SelectsTheFirstValue()
        {
            // Commas without spaces split the same way, and "No" highlights the second button.
            var view = new ListSegmentedButtonsView { Values = "Yes,No", SelectedValue = "No" };
            Assert.Equal(new[] { Color.White, Selected }, Buttons(view).Select(x => x.BackgroundColor));

            // An empty string counts as no selection and falls back to the first value.
            view.SelectedValue = "";

            Assert.Equal("Yes", view.SelectedValue);
            Assert.Equal(new[] { Selected, Color.White }, Buttons(view).Select(x => x.BackgroundColor));
        }

        [Fact]
        public void SegmentedButtons_SelectedBeforeValues_StaysSelected_NoValuesNoButtons()
        {
            // SelectedValue is set before Values here, and it survives the building of the buttons
            // instead of being replaced by the first value.
            var view = new ListSegmentedButtonsView { SelectedValue = "No", Values = "Yes,No" };
            Assert.Equal("No", view.SelectedValue);
            Assert.Equal(new[] { Color.White, Selected }, Buttons(view).Select(x => x.BackgroundColor));

            // With null Values every button is removed.
            view.Values = null;

            Assert.Empty(Buttons(view));
        }

        [Fact]
        public void Indentation_SetBeforeTheLabelIsAttached_IsAppliedOnAttach()
        {
            // These values are set while the behavior is detached; a left margin of 50 is what
            // these three values give once it attaches.
            var indentation = new IndentationBehavior { TapSpace = 20, Offset = 10, Indentation = 2 };
            var label = new Label();

            label.Behaviors.Add(indentation);

            Assert.Equal(50, label.Margin.Left);
        }

        [Fact]
        public void NumberSelector_ShowsMinToMax_AndKeepsTheValueInRange()
        {
            // The range is inclusive at both ends (1 to 4 gives four labels), and Value starts at
            // MinValue.
            var selector = new AceNumberSelector { MinValue = 1, MaxValue = 4 };
            Assert.Equal(new[] { "1", "2", "3", "4" }, Numbers(selector).Select(x => x.Text));
            Assert.Equal(1, selector.Value);

            // The order matters: 4 is in range until the maximum drops, and lowering it to 3
            // clamps Value to 3 and rebuilds the labels.
            selector.Value = 4;
            selector.MaxValue = 3;

            Assert.Equal(3, selector.Value);
            Assert.Equal(new[] { "1", "2", "3" }, Numbers(selector).Select(x => x.Text));
        }

        [Fact]
        public void NumberSelector_TappingANumber_SelectsIt_RaisesTheEvent_AndRunsTheCommand()
        {
            var tapped = new List<int>();
            // "none" tells a command that never ran apart from one that ran with a null parameter.
            object executed = "none";
            var selector = new AceNumberSelector { MinValue = 1, MaxValue = 4, NumberTappedCommand = new Command(x => executed = x) };
            selector.NumberTapped += (s, e) => tapped.Add(e.Value);

            // Index 2 is the third label, which is the number 3 when the range starts at 1.
            Tap(Numbers(selector)[2]);

            Assert.Equal(3, selector.Value);
            Assert.Equal(new[] { 3 }, tapped);
            Assert.Equal(3, executed);
            Assert.Equal(Selected, Numbers(selector)[2].BackgroundColor);
            Assert.Equal(Color.White, Numbers(selector)[0].BackgroundColor);
        }

        [Fact]
        public void NumberSelector_CommandRefusingTheNumber_RunsWithoutIt()
        {
            object executed = "none";
            // CanExecute accepts only a null parameter. The number is refused, so the command
            // still runs, but with null. With no range set, the label at index 5 stands for 5.
            var selector = new AceNumberSelector { NumberTappedCommand = new Command(x => executed = x, x => x == null) };

            Tap(Numbers(selector)[5]);

            Assert.Equal(5, selector.Value);
            Assert.Null(executed);
        }

        [Fact]
        public void ValidableProperty_IsValidUntilValidated_ThenFollowsTheRule()
        {
            // The rule is a predicate on Value, and its message becomes ErrorMessage when the rule
            // fails.
            var name = new ValidableProperty<string>(x => !string.IsNullOrWhiteSpace(x), "Enter a site name.");
            // Before the first Validate call, IsValid is true even though the null Value would
            // fail the rule.
            Assert.True(name.IsValid);

            Assert.False(name.Validate());
            Assert.Equal("Enter a site name.", name.ErrorMessage);

            name.Value = "T314024";
            Assert.True(name.Validate());
            Assert.True(name.IsValid);
        }

        [Fact]
        public void ValidableProperty_RuleThatThrows_IsInvalid()
        {
            // With a null Value, x.Length throws NullReferenceException, and Validate reports
            // false instead of letting it escape.
            var name = new ValidableProperty<string>(x => x.Length > 0, "Enter a site name.");

            Assert.False(name.Validate());
        }
    }
}
