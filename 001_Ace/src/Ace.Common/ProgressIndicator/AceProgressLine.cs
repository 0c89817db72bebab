using Xamarin.Forms;

namespace Ace.Common.ProgressIndicator
{
    /// <summary>
    /// The line of the <see cref="AceProgessLayout"/>: done (up to the current step) or future.
    /// </summary>
    public class AceProgressLine : BoxView
    {
        public bool IsDone { get; set; }
    }
}
