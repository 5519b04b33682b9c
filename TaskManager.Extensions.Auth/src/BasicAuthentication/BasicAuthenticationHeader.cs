/*
 * Produces a Basic Authorization header whose parameter is the Base64 of the UTF-8 text
 * "username:password". Callers must use the static Create, because both constructors are private.
 */
using System;
using System.Net.Http.Headers;
using System.Text;

namespace TaskManager.Extensions.Auth.BasicAuthentication
{
    /// <summary>
    /// Builds the Authorization header value for outgoing calls.
    /// </summary>
    public class BasicAuthenticationHeader : AuthenticationHeaderValue
    {
        private BasicAuthenticationHeader(string scheme) : base(scheme)
        { }

        private BasicAuthenticationHeader(string scheme, string parameter) : base(scheme, parameter)
        { }

        public static BasicAuthenticationHeader Create(string username, string password)
        {
            // For example, username "a" and password "b" join to "a:b", which encodes to "YTpi".
            return new BasicAuthenticationHeader("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
        }
    }
}
