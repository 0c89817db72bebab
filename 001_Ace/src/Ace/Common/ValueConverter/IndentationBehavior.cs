/*
 * Indents a Label by setting its left margin to Offset plus Indentation times TapSpace. The
 * behavior keeps the attached label in a field and recomputes the margin when it attaches and
 * whenever Indentation changes. It forwards the label's binding context to itself, so Indentation
 * can be bound to the label's data.
 */
using System;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter
{
    public class IndentationBehavior : Behavior<Label>
    {
        /// <summary>
        /// Bindable so XAML bindings can drive it; with the default of 0 the margin equals Offset
        /// alone.
        /// </summary>
        public static BindableProperty IndentationProperty = BindableProperty.Create
            ("Indentation", typeof (int), typeof (IndentationBehavior), 0);

        public int Indentation
        {
            get { return (int) GetValue(IndentationProperty); }
            set { SetValue(IndentationProperty, value); }
        }

        /// <summary>
        /// Plain CLR properties: changing TapSpace or Offset after attaching does not move the
        /// label until Indentation changes or the behavior is attached again.
        /// </summary>
        public double TapSpace { get; set; }

        public double Offset { get; set; }

        protected override void OnAttachedTo(Label bindable)
        {
            base.OnAttachedTo(bindable);
            _attachedObject = bindable;

            // Behaviors do not inherit their element's BindingContext in Xamarin.Forms, so it is
            // copied across on every change.
            _attachedObject.BindingContextChanged += AttachedObjectOnBindingContextChanged;

            UpdateMargin();
        }

        protected override void OnDetachingFrom(Label bindable)
        {
            base.OnDetachingFrom(bindable);

            // Unsubscribing before clearing the field keeps the label's event from calling back
            // into a detached behavior.
            _attachedObject.BindingContextChanged -= AttachedObjectOnBindingContextChanged;
            _attachedObject = null;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == IndentationProperty.PropertyName)
            {
                UpdateMargin();
            }
        }

        private void UpdateMargin()
        {
            // set before the label is attached (applied when it is), or after it is detached
            if (_attachedObject == null)
            {
                return;
            }

            // Example: Offset 10, Indentation 2 and TapSpace 15 give 10 + 2*15 = 40 units of left
            // margin.
            var margin = Offset + Indentation*TapSpace;

            _attachedObject.Margin = new Thickness(margin, 0, 0, 0);
        }

        private void AttachedObjectOnBindingContextChanged(object sender, EventArgs eventArgs)
        {
            // Assigning BindingContext re-evaluates the Indentation binding, which reaches
            // OnPropertyChanged and UpdateMargin.
            BindingContext = _attachedObject.BindingContext;
        }

        private Label _attachedObject;
    }
}
