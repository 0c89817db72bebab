/*
 * Holds an API key and, optionally, a user id, set through its constructors.
 */
namespace Hub.Core.Models
{
    public class LoginResult
    {
        public string ApiKey { get; set; }

        public string Id { get; set; }

        public LoginResult(string apiKey)
        {
            ApiKey = apiKey;
        }

        /// <summary>
        /// Reuses the key-only constructor, then sets Id.
        /// </summary>
        public LoginResult(string apiKey, string userId)
            : this(apiKey)
        {
            Id = userId;
        }
    }
}
