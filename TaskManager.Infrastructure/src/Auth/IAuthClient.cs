/*
 * Declares the asynchronous authentication calls. Password login and the passwordless code and
 * magic-link checks return LoginResponse. Impersonation, the Google, Apple and Slack logins,
 * Refresh, external registration and Connect return AuthData. The two account registrations return
 * AccountRegistrationResult.
 */
using TaskManager.Infrastructure.Auth;

namespace TaskManager.Infrastructure.Auth;

public interface IAuthClient
{
    Task<LoginResponse> Login(string userName, string password);

    Task<AuthData> Impersonate(ImpersonateParameters parameters);

    Task<AuthData> LoginWithGoogle(ExternalLoginParameters parameters);

    Task<AuthData> LoginWithApple(ExternalLoginParameters parameters);

    Task<AuthData> LoginWithSlack(LoginWithSlackParameters parameters);

    /// <summary>
    /// Refresh takes the user name together with the refresh token, so callers must keep both.
    /// </summary>
    Task<AuthData> Refresh(string userName, string refreshToken);

    Task<AuthData> RegisterWithGoogle(string modelRegistrationCode, string knownLanguage);

    Task<AuthData> RegisterWithApple(string registrationCode, string knownLanguage);

    Task<AccountRegistrationResult> Register(AccountRegisterRequest registrationRequest);
    /// <summary>
    /// The client id, secret, code and redirect URI match the parameters of an OAuth 2.0
    /// authorization-code exchange.
    /// </summary>
    Task<AuthData> Connect(string clientId, string clientSecret, string code, string redirectUri);
    Task<LoginResponse> VerifyPasswordlessCode(string email, string code);
    Task<LoginResponse> VerifyMagicLink(string token);
    Task<AccountRegistrationResult> RegisterPasswordless(PasswordlessRegisterRequest request);
}
