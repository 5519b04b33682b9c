/*
 * Authenticates requests within the ASP.NET Core authentication system by checking a Basic
 * Authorization header against one username and password from the scheme options.
 * HandleAuthenticateAsync parses the header and decodes the Base64 credentials. On a match it
 * issues a ticket whose name and name-identifier claims both hold the configured username. Any
 * parse or decode error becomes a failure result instead of an exception. HandleChallengeAsync
 * answers with 401 and a WWW-Authenticate header that names the configured realm.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace TaskManager.Extensions.Auth.BasicAuthentication
{
    /// <summary>
    /// Обработчик AuthenticationHandler для базовой авторизации
    /// После подключения этого обработчика в ~/Startup.cs
    /// например:
    /// services.AddAuthentication("Basic")
    /// .AddScheme&lt;BasicAuthenticationOptions, BasicAuthenticationHandler&gt;("Basic", opts => {
    ///     opts.Username = "myUserName";
    ///     opts.Password = "myPassword";
    /// });
    /// можно применять атрибуты [Autorize] для защиты ресурсов в контроллерах или средствами add on Filters
    /// </summary>
    public class BasicAuthenticationHandler : AuthenticationHandler<BasicAuthenticationOptions>
    {
        /// <summary>
        /// Конструктор обработчика базовой авторизации
        /// </summary>
        /// <param name="options"></param>
        /// <param name="logger"></param>
        /// <param name="encoder"></param>
        /// <param name="clock"></param>
        public BasicAuthenticationHandler(
            IOptionsMonitor<BasicAuthenticationOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            Microsoft.AspNetCore.Authentication.ISystemClock clock)
            : base(options, logger, encoder, clock)
        {
        }

        /// <summary>
        /// Реализация обработчика AuthenticationHandler для базовой авторизации
        /// </summary>
        /// <returns></returns>
        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // A request without the header fails at once, before the options are read.
            if (!Request.Headers.ContainsKey("Authorization"))
            {
                return Task.FromResult(AuthenticateResult.Fail("Missing Authorization Header"));
            }

            var username = Options.Username;
            var password = Options.Password;

            try
            {
                // Parse throws on a malformed header value, and the catch below turns that into
                // the generic invalid-header failure.
                var authHeader = AuthenticationHeaderValue.Parse(Request.Headers["Authorization"]);
                // The != comparison is ordinal and case-sensitive, so a header using "basic" in
                // lower case is rejected.
                if (authHeader.Scheme != BasicAuthenticationDefaults.AuthenticationScheme) // "Basic"
                {
                    return Task.FromResult(AuthenticateResult.Fail("Invalid Authorization Scheme"));
                }
                if (String.IsNullOrEmpty(authHeader.Parameter))
                {
                    return Task.FromResult(AuthenticateResult.Fail("Missing Credentials"));
                }
                // A parameter that is not valid Base64 throws FormatException here, which the same
                // catch handles.
                var credentialBytes = Convert.FromBase64String(authHeader.Parameter);
                // A limit of two parts keeps colons inside the password, so "user:pa:ss" gives
                // "user" and "pa:ss". Without any colon there is only one part, reading index 1
                // throws, and the request fails as an invalid header.
                var credentials = System.Text.Encoding.UTF8.GetString(credentialBytes).Split(new[] { ':' }, 2);
                var inputUserName = credentials[0];
                var inputPassword = credentials[1];
                // логика авторизации
                if (String.IsNullOrWhiteSpace(username) || !(username.Equals(inputUserName)) ||
                    String.IsNullOrWhiteSpace(password) || !(password.Equals(inputPassword)))
                {
                    // This is reached when either configured value is blank, which makes such
                    // options reject every request, or when either input differs in any character,
                    // including case.
                    return Task.FromResult(AuthenticateResult.Fail("Invalid Username or Password"));
                }
            }
            catch
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid Authorization Header"));
            }

            // Both claims use the configured username, which now equals the input. The scheme name
            // serves as both the identity's authentication type and the ticket's scheme.
            return Task.FromResult(AuthenticateResult.Success(
                    new AuthenticationTicket(new ClaimsPrincipal(
                            new ClaimsIdentity(new[] {
                                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", username),
                                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", username) },
                    // переменная Scheme это описание параметров - https://github.com/aspnet/AspNetCore/blob/master/src/Security/Authentication/Core/src/AuthenticationHandler.cs#L133
                    Scheme.Name)),
                    Scheme.Name)));
        }

        /// <summary>
        /// Метод вызывается, если авторизация не выполнена
        /// </summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        protected async override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // Authentication runs at most once per request, and a cached result is reused before
            // the challenge is written.
            await HandleAuthenticateOnceSafeAsync();
            Response.StatusCode = 401;
            // A null Realm still produces realm="" in the header.
            Response.Headers.Append("WWW-Authenticate", $@"Basic realm=""{Options.Realm}""");
        }
    }
}
