/*
 * Fixed QA base URL with no handler, so HttpService builds its own cookie-aware handler.
 */
namespace Ace.Api.Services
{
    public class QaHttpServiceOption : HttpServiceOption
    {
        public QaHttpServiceOption()
            : base("https://qa.battery-cloud.example", null)
        {
        }
    }
}
