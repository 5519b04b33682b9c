/*
 * Authenticates every request as the local current user profile; it reads no credentials from the
 * request. OPTIONS requests succeed with an identity that has no claims. When there is no current
 * profile, the handler returns NoResult. Otherwise the identity gets the display name, a name
 * identifier and a user id claim, both of the last two set from the profile's user id.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TaskManager.Application;
using TaskManager.Identity;

internal class UserProfileAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    private const string AuthenticationScheme = "UserProfile";
    private readonly IUserProfilesService _userProfilesService;

    public UserProfileAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder,
        IUserProfilesService userProfilesService
    )
        : base(options, logger, encoder)
    {
        _userProfilesService = userProfilesService;
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // The identity has an authentication type, so IsAuthenticated is true even for the
        // claim-less OPTIONS ticket.
        var identity = new ClaimsIdentity(AuthenticationScheme);
        var principal = new ClaimsPrincipal(identity);

        // Preflight OPTIONS requests carry no credentials. Here they pass authentication before
        // any profile lookup is done.
        if (Context.Request.Method == "OPTIONS")
        {
            var optionsTicket = new AuthenticationTicket(principal, AuthenticationScheme);
            return Task.FromResult(AuthenticateResult.Success(optionsTicket));
        }

        var user = _userProfilesService.GetCurrentUserProfile();

        if (user == null)
        {
            // NoResult means this handler did not sign anyone in, and authorization decides what
            // happens next.
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        // The same id value fills both id claims, each typed as a 64-bit integer.
        var instanceUserId = user.UserId.Value;

        identity.AddClaim(new Claim(ClaimTypes.Name, user.DisplayName, ClaimValueTypes.String));
        identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, instanceUserId, ClaimValueTypes.Integer64));
        identity.AddClaim(new Claim(TaskManagerClaims.UserId, instanceUserId, ClaimValueTypes.Integer64));

        var ticket = new AuthenticationTicket(principal, AuthenticationScheme);
        return Task.FromResult(AuthenticateResult.Success(ticket));
    }
}
