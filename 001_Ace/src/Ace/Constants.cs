/*
 * Holds app-wide values: a manuals link, navigation keys equal to their page type names, and two
 * default reserve-time numbers.
 */
namespace Ace
{
    public static class Constants
    {
        #region URL
        public static string OnlineManuals = "http://www.vendor.example/ace-documentation";
        #endregion

        public const string BaseNavigationPage = "BaseNavigationPage";
        public const string StartPage = "StartPage";

        public static int DefaultReserveTimeMin = 3;
        public static int DefaultReserveTimeDesign = 6;
    }

}
