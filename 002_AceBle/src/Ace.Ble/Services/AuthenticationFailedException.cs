/*
 * Exception type for failed authentication, built only without arguments and adding no fields.
 */
using System;

namespace Ace.Ble.Services
{
    public class AuthenticationFailedException : Exception
    {
        public AuthenticationFailedException()
        {
        }
    }
}
