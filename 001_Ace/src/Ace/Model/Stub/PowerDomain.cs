/*
 * A test power domain whose gateway serial and MAC are static prefixes with the caller's suffix
 * appended, so "0217" gives "XZ9000000217".
 */
using Ace.Common;

namespace Ace.Model.Stub
{
    public class PowerDomain : Model.PowerDomain
    {
        public static string SerialNumberFormat = "XZ900000";

        public static string MacAddressFormat = "701DC4F0";

        public PowerDomain(string identifier, string macEnd)
        {
            this.GatewaySerialNumber = SerialNumberFormat + identifier;
            this.GatewayMacAddress = MacAddressFormat + macEnd;
        }
    }
}
