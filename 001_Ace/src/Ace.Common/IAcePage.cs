using Xamarin.Forms;

namespace Ace.Common
{
	/// <summary>
	/// Handle TabbedPage icons
	/// </summary>
	public interface IAcePage
	{
		/// <summary>
		/// Icon shown on the tab while this page is selected.
		/// </summary>
		ImageSource SelectedIcon { get; set; }
	}
}
