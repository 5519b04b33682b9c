/*
 * Declares a synchronous call that turns a user name and refresh token into a string-to-string
 * dictionary.
 */
namespace TaskManager.Infrastructure.Auth;

public interface IImpersonateRefreshToken
{
    IDictionary<string, string> Impersonate(string userName, string refreshToken);
}
