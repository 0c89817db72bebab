/*
 * Holds username, password and an optional application id, which may be null.
 */
using System;

namespace Hub.Core.Models
{
    public sealed class LoginModel
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public Guid? ApplicationId { get; set; }
    }
}
