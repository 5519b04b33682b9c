/*
 * Authentication handler for an ApiKey scheme. It reads the Authorization header and resolves the
 * key to a user through IApiKeyIdentityService. When the key is found, it issues a ticket carrying
 * the user id and display name as claims. Requests without the header are left to other schemes.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using System.Net.Http.Headers;
using TaskManager.Identity;

namespace TaskManager.Infrastructure.Auth.ApiKeyAuthentication;

public class ApiKeyAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    private readonly IApiKeyIdentityService _identityService;


    public ApiKeyAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory logger,
        UrlEncoder encoder,
        IApiKeyIdentityService identityService)
        : base(options, logger, encoder)
    {
        _identityService = identityService;
    }
    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // If we don't have an authorization header then this request doesn't
        // have a chance of logging in with this auth method
        if (!Request.Headers.TryGetValue(HeaderNames.Authorization, out var authorization))
        {
            return AuthenticateResult.NoResult();
        }

        try
        {
            // A header of ApiKey k1 parses to scheme ApiKey and parameter k1; the scheme
            // comparison is ordinal and case-sensitive.
            var authHeader = AuthenticationHeaderValue.Parse(authorization);
            if (authHeader.Scheme != "ApiKey")
            {
                return AuthenticateResult.Fail("Invalid scheme: " + authHeader.Scheme);
            }

            // Now look up the API key identity via the header parameter
            var apiKey = authHeader.Parameter;
            var identity = await _identityService.GetIdentityAsync(apiKey);
            if (identity == null)
            {
                return AuthenticateResult.Fail("Invalid ApiKey");
            }

            // Build the claims from the identity and create the ticket
            var authTicket = new AuthenticationTicket(new ClaimsPrincipal(
                    new ClaimsIdentity(new[]
                        {
                            new Claim(TaskManagerClaims.UserId,
                                identity.UserId),
                            new Claim(ClaimTypes.Name, identity.Username)
                        },
                        Scheme.Name)),
                Scheme.Name);

            // The claims are issued under this scheme's name, which also serves as the identity's
            // authentication type.
            return AuthenticateResult.Success(authTicket);
        }
        catch
        {
            // This catch covers malformed headers, which make Parse throw FormatException, and
            // failures from the identity lookup alike.
            return AuthenticateResult.Fail("Invalid Authorization Header");
        }
    }

    /// <summary>
    /// Runs authentication once (the base class caches the result), then sets 401 and adds a
    /// response header named Authorization with the value ApiKey. The base challenge is not called.
    /// </summary>
    protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        await HandleAuthenticateOnceSafeAsync();

        Response.StatusCode = 401;
        Response.Headers.Append(HeaderNames.Authorization, "ApiKey");
    }
}
