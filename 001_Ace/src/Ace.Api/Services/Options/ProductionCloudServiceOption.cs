/*
 * Lists the REST paths as fixed strings. The delete path ends in a slash, ready for an id to be
 * appended. The search path has one {0} slot compared against a battery serial number, and the
 * upload path has {0} and {1} slots.
 */
namespace Ace.Api.Services
{
    public class ProductionCloudServiceOption : ICloudServiceOption
    {
        public string EndpointsRestAuthorize => "/rest/authorize";

        public string EndpointsRestWarehouseInstallsite => "/rest/warehouse/installsite";

        public string EndpointsRestWarehouseDeleteReport => "/rest/warehouse/installsite/id/";

        public string EndpointsRestSearchReport => "/rest/warehouse/installsite?limit=1&sort=desc:timestamp&\"powerdomains.cabinets.batteries.serial_number\"=eq$'{0}'";

        public string EndpointsRestUploadFormat => "/rest/media/installsite/{0}/{1}";
    }
}
