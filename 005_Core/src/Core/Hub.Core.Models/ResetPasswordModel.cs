/*
 * Holds the email address for which a password reset is requested.
 */
namespace Hub.Core.Models
{
    public class ResetPasswordModel
    {
        public string Email { get; set; }
    }
}
