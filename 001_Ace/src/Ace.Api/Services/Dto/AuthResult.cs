/*
 * Holds the JSON returned by authorization. Json.NET matches each property by its name, except
 * DistMailAddress, which reads the dist_mail_address key.
 */
using Newtonsoft.Json;

namespace Ace.Api.Services
{
    public class AuthResult
    {
        public string AuthCode { get; set; }

        public string CustomerName { get; set; }

        public string Phone { get; set; }

        public string Organization { get; set; }

        public string Name { get; set; }

        public string Parent { get; set; }

        public string Uuid { get; set; }

        [JsonProperty(PropertyName = "dist_mail_address")]
        public string DistMailAddress { get; set; }

        public object Cookie { get; set; }
    }
}
