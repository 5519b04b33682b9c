/*
 * Guards every later pipeline step with Basic authentication. A request reaches the next delegate
 * only when its decoded credentials match the options instance given at construction. Otherwise
 * the pipeline stops with 401 and a challenge header. Unlike the handler, it sets no user identity
 * on the context.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace TaskManager.Extensions.Auth.BasicAuthentication
{
    public class BasicAuthenticationMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly BasicAuthenticationOptions _options;

        public BasicAuthenticationMiddleware(RequestDelegate next, BasicAuthenticationOptions options)
        {
            _next = next;
            _options = options;
        }

        public async Task Invoke(HttpContext context)
        {
            string authHeader = context.Request.Headers["Authorization"];
            // Only the exact prefix "Basic " with its trailing space qualifies, and any other
            // header falls through to the 401 response.
            if (authHeader != null && authHeader.StartsWith("Basic "))
            {
                // Get the credentials from request header
                var encodedPart = authHeader.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                string credentials = encodedPart.Length > 1 ? encodedPart[1] : null;

                if (!string.IsNullOrWhiteSpace(credentials))
                {
                    string userCredentials;
                    try
                    {
                        userCredentials = System.Text.Encoding.UTF8
                            .GetString(Convert.FromBase64String(credentials));
                    }
                    catch (FormatException)
                    {
                        // Invalid Base64 leaves userCredentials null, which makes username and
                        // password null and fails IsAuthorized.
                        userCredentials = null;
                    }

                    // With a limit of two, "a:b:c" gives "a" and "b:c". Text without a colon gives
                    // a single part, so both values stay null.
                    string[] parts = userCredentials?.Split(':', 2, StringSplitOptions.None);
                    string username = parts?.Length == 2 ? parts[0] : null;
                    string password = parts?.Length == 2 ? parts[1] : null;

                    if (IsAuthorized(username, password))
                    {
                        await _next.Invoke(context);
                        // Returning here skips the challenge header and the status set below.
                        return;
                    }
                }
            }

            // Return authentication type (causes browser to show login dialog)
            context.Response.Headers["WWW-Authenticate"] = "Basic";

            if (!string.IsNullOrWhiteSpace(_options.Realm))
            {
                // The realm is appended only when it is non-blank, giving for example Basic
                // realm="tasks".
                context.Response.Headers["WWW-Authenticate"] += " realm=\"" + _options.Realm + "\"";
            }

            // Return unauthorized
            context.Response.StatusCode = 401;
        }

        private bool IsAuthorized(string username, string password)
        {
            // The username match ignores case, while the password must match exactly, and a null
            // configured value rejects every request.
            return _options.Username != null && _options.Username.Equals(username, StringComparison.InvariantCultureIgnoreCase)
                && _options.Password != null && _options.Password.Equals(password);
        }
    }
}
