/*
 * Raised when sign-in returns a non-200 status; the message embeds that status and the raw
 * response body.
 */
using RestSharp;
using System;

namespace Renvitec.Client.Types
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(IRestResponse response) : base(string.Format("Błąd autentykacji ({0}): {1}", response.StatusCode, response.Content))
        {
        }
    }
}
