/*
 * Supplies the redirect URLs for successful and failed Google login connections.
 */
namespace TaskManager.Client.Api.Accounts
{
    public interface IConfigureGoogleLoginRedirects
    {
        string ConnectionSuccessfulUrl { get; }
        string ConnectionFailedUrl { get; }
    }
}
