/*
 * Builds the form fields for an OAuth 2.0 refresh_token grant, adding the configured client id and
 * the user name to the given refresh token; each call makes a new dictionary.
 */
namespace TaskManager.Infrastructure.Auth;

public class UserRefreshTokenImpersonationService : IImpersonateRefreshToken
{
    private readonly IConfigureAuthClient _configuration;

    public UserRefreshTokenImpersonationService(IConfigureAuthClient configuration)
    {
        _configuration = configuration;
    }

    public IDictionary<string, string> Impersonate(string userName, string refreshToken) =>
        new Dictionary<string, string>
        {
            ["client_id"] = _configuration.ClientId,
            ["grant_type"] = "refresh_token",
            ["username"] = userName,
            ["refresh_token"] = refreshToken
        };
}
