using Xamarin.Forms;

namespace Ace.Common.Effects
{
	/// <summary>
	/// Applies the element's custom font (FontFamily) on the platform.
	/// </summary>
	public class CustomFontEffect : RoutingEffect
	{
		public CustomFontEffect() : base("Ace.CustomFontEffect")
		{
		}
	}
}
