/*
 * Contract for turning HttpContent into a typed object of T.
 */
using System.Net.Http;

namespace norvaLia.Net
{
    public interface IHttpContentDeserializer
    {
        T DeserializeContent<T>(HttpContent httpContent);
    }
}
