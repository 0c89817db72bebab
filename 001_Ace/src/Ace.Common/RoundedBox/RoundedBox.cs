/*
 * Adds a bindable CornerRadius to BoxView, defaulting to 0.0 with one-way binding; this code only
 * stores and returns the value.
 */
using Xamarin.Forms;

namespace Ace.Common.RoundedBox
{
	/// <summary>
	/// Box with rounded corners.
	/// </summary>
	public class RoundedBox : BoxView
	{
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(RoundedBox), 0.0, BindingMode.OneWay);

		public double CornerRadius
		{
			get { return (double)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}
	}
}
