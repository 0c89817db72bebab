/*
 * Builds test batteries already marked Installed, with a serial number and MAC address made by
 * appending the identifier to the static prefixes.
 */
namespace Ace.Model.Stub
{
    public class Battery : Model.Battery
    {
        #region Constructor, Destructor
        public Battery(string identifier)
        {
            SerialNumber = SerialNumberFormat + identifier;
            MacAddress = MacAddressFormat + identifier;
            InstallStatus = InstallStatus.Installed;
        }
        public Battery(string identifier, int shelf, int positionOnShelf, int stringNumber, int positionInString) : this(identifier)
        {
            ShelfNumber = shelf;
            PositionOnShelf = positionOnShelf;
            StringNumber = stringNumber;
            PositionInString = positionInString;
        }
        #endregion
        #region Public properties
        /// <summary>
        /// These prefixes are public and mutable, so changing them alters every stub built
        /// afterwards.
        /// </summary>
        public static string SerialNumberFormat = "XX000000";
        public static string MacAddressFormat = "701DC4DE";
        #endregion
    }
}
