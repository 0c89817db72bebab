/*
 * A TabbedPage subclass with no members beyond an empty constructor.
 */
using Xamarin.Forms;

namespace Ace.Common.TabbedPage
{
    public class AceTabbedPage : global::Xamarin.Forms.TabbedPage
    {
        public AceTabbedPage()
        {
        }
    }
}
