namespace Ace.Api.Services
{
    public interface ICloudServiceOption
    {
        string EndpointsRestAuthorize { get; }

        string EndpointsRestWarehouseInstallsite { get; }

        string EndpointsRestWarehouseDeleteReport { get; }

        string EndpointsRestSearchReport { get; }

        string EndpointsRestUploadFormat { get; }
    }
}
