/*
 * Reads the Google sign-in redirect targets once, at construction, from the google:oauth
 * configuration section; a missing key leaves the matching URL null.
 */
using Microsoft.Extensions.Configuration;

namespace TaskManager.Client.Api.Accounts;

public class GoogleLoginRedirectsConfiguration: IConfigureGoogleLoginRedirects
{
    public string ConnectionSuccessfulUrl { get; }
    public string ConnectionFailedUrl { get; }

    public GoogleLoginRedirectsConfiguration(IConfiguration configuration)
    {
        var section = configuration.GetSection("google:oauth");
        ConnectionSuccessfulUrl = section.GetValue<string>("connectionSuccessUrl");
        ConnectionFailedUrl = section.GetValue<string>("connectionFailedUrl");
    }
}
