/*
 * Plain content page whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;

namespace Ace.Page.Common
{
	public partial class CompatibilityProblemPage : ContentPage
	{
		public CompatibilityProblemPage ()
		{
			InitializeComponent ();
		}
	}
}
