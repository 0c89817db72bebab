namespace Ace.Api.Services
{
    public class ProductionHttpServiceOption : HttpServiceOption
    {
        public ProductionHttpServiceOption()
            : base("https://www.battery-cloud.example/", null)
        {
        }
    }
}
