/*
 * Carries either a view value or a title with HTML content; the half that is not used stays at its
 * default.
 */
using Ace.Common;

namespace Ace.Payload.Info
{
	public class InfoViewPayload : Payload
	{
		public InfoViewPayload (AceView aceView)
		{
			AceView = aceView;
		}

		public InfoViewPayload (string itemTitle, string content)
		{
			Title = itemTitle;
			Html = content;
		}

		public AceView AceView { get; }


		public string Title { get; }

		public string Html { get; }
	}
}
