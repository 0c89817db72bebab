/*
 * A ScanPage subclass that adds nothing; its constructor only calls ScanPage's.
 */
using Ace.Page.Common;

namespace Ace.Page.Battery
{
    public class FindBatteryScanPage : ScanPage
    {
        public FindBatteryScanPage() : base()
        {
        }
    }
}
