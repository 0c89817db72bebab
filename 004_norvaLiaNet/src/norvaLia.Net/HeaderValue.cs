/*
 * Name-value pair that the request helpers turn into an HTTP request header.
 */
namespace norvaLia.Net
{
    public class HeaderValue 
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
