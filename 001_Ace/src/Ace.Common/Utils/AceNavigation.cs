namespace Ace.Common.Utils
{
	/// <summary>
	/// Names of the pages used in navigation uris.
	/// </summary>
	public static class AceNavigation
	{
		public const string NavigationPage = "NavigationPage";
		public const string BaseNavigationPage = "BaseNavigationPage";
		public const string ImageViewerPage = "ImageViewerPage";
		public const string GatewaySelectPage = "GatewaySelectPage";
		public const string FinalizePage = "FinalizePage";
	}
}
