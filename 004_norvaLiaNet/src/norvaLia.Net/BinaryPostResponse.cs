/*
 * Carries the result of HttpRequest.PostBinary: the response body text and a success flag.
 */
namespace norvaLia.Net
{
    public class BinaryPostResponse
    {
        public string Response { get; set; }
        public bool Success { get; set; }
    }
}
