/*
 * HttpResponse plus the deserialized body, which stays at its default unless the status was 200.
 */
namespace norvaLia.Net
{
    public class JsonResponse<T> : HttpResponse
    {
        public T Data { get; set; }
    }
}
