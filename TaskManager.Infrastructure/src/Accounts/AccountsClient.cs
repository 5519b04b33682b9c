/*
 * Sends a password change for the scoped user to the accounts service and turns the response
 * status into a result. A 400 gives null and a 412 throws UnsupportedApiVersion. Any other failure
 * throws from EnsureSuccessStatusCode. A success reports PasswordChanged true without reading the
 * body. Requests go through the named client that AccountsHttpClient registers.
 */
using System.Net;
using Newtonsoft.Json;
using TaskManager.Application;
using TaskManager.Common.ApiVersioning;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.Accounts;

public class AccountsClient : IAccountsClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly UserProfile _scopeUser;

    public AccountsClient(IHttpClientFactory httpClientFactory, UserProfile scopeUser)
    {
        _httpClientFactory = httpClientFactory;
        _scopeUser = scopeUser;
    }

    public async Task<ChangePasswordData> ChangePassword(string oldPassword, string newPassword)
    {
        using var httpClient = BuildHttpClient();
        const string uri = "accounts/password/change";

        using var request = new HttpRequestMessage(HttpMethod.Put, $"{uri}");
        // Attaching the profile lets handlers in the client pipeline read it back;
        // UnsupportedApiVersionHttpMessageHandler uses it to disable synchronization on a 412.
        request.SetUserProfile(_scopeUser);

        var stringContent = JsonConvert.SerializeObject(new Dictionary<string, string>
        {
            { "oldPassword", oldPassword },
            { "newPassword", newPassword },
        });

        request.Content = new StringContent(stringContent, System.Text.Encoding.UTF8, "application/json");
        using var response = await httpClient.SendAsync(request)
            .ConfigureAwait(false);

        // A rejected password comes back as null rather than as an exception.
        if (response.StatusCode == HttpStatusCode.BadRequest)
        {
            return null;
        }

        if (response.StatusCode == HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion();
        }

        response.EnsureSuccessStatusCode();
        return new ChangePasswordData { PasswordChanged = true };
    }

    private HttpClient BuildHttpClient()
    {
        return _httpClientFactory.CreateClient(AccountsHttpClient.NAME);
    }
}
