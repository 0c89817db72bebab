/*
 * Takes the base URL from the ACE_CLOUD_URL environment variable when it is set, otherwise a fixed
 * default, and passes no handler.
 */
namespace Ace.Api.Services
{
    public class ProductionHttpServiceOption : HttpServiceOption
    {
        public ProductionHttpServiceOption()
            : base(System.Environment.GetEnvironmentVariable("ACE_CLOUD_URL") ?? "https://www.battery-cloud.example/", null)
        {
        }
    }
}
