/*
 * Holds the application id and email given when registering.
 */
using System;

namespace Hub.Core.Models
{
    public class RegisterModel
    {
        public Guid ApplicationId { get; set; }

        public string Email { get; set; }
    }
}
