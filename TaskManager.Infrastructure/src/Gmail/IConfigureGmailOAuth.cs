/*
 * Supplies four Gmail OAuth settings as strings: client id, client secret, connect URL and
 * redirect URL.
 */
namespace TaskManager.Infrastructure.Gmail;

public interface IConfigureGmailOAuth
{
    string ClientId { get; }

    string ClientSecret { get; }

    string ConnectUrl { get; }

    string OAuthRedirectUrl { get; }
}
