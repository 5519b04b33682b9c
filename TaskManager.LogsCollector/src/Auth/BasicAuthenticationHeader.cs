/*
 * Builds an HTTP Basic authorization header: the username and password are joined with a colon,
 * encoded as ASCII bytes, and Base64-encoded into the header parameter.
 */
using System;
using System.Net.Http.Headers;
using System.Text;

namespace TaskManager.LogsCollector.Auth;

internal class BasicAuthenticationHeader : AuthenticationHeaderValue
{
    private BasicAuthenticationHeader(string scheme) : base(scheme)
    {
    }

    private BasicAuthenticationHeader(string scheme, string parameter) : base(scheme, parameter)
    {
    }

    public static BasicAuthenticationHeader Create(string username, string password)
    {
        return new BasicAuthenticationHeader(
            scheme: "Basic",
            parameter: Convert.ToBase64String(Encoding.ASCII.GetBytes($"{username}:{password}")));
    }
}
