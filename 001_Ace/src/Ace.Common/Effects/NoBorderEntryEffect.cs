using Xamarin.Forms;

namespace Ace.Common.Effects
{
	/// <summary>
	/// Removes the platform's border from an entry.
	/// </summary>
	public class NoBorderEntryEffect : RoutingEffect
	{
		public NoBorderEntryEffect() : base("Ace.NoBorderEntryEffect")
		{
		}
	}
}
