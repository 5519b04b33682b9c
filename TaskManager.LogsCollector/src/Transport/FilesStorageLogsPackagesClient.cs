/*
 * Uploads a package stream by POSTing it to a path built from the package name, with a Basic
 * authorization header made from the class's username and password constants. Each call gets the
 * named client set up in FilesStorageLogsClient, so the base address and the 30-minute timeout
 * come from that registration. A non-success status code makes EnsureSuccessStatusCode throw
 * HttpRequestException.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.LogsCollector.Auth;

namespace TaskManager.LogsCollector.Transport;

public class FilesStorageLogsPackagesClient : ILogsPackagesClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private const string Username = "logs-collector";
    private const string Password = "<password>";

    public FilesStorageLogsPackagesClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Posts the package stream under the given name; a rejected upload throws, so callers retry it.
    /// </summary>
    public async Task SendAsync(string name, Stream packageStream, CancellationToken cancellationToken)
    {
        // The path is relative, so it resolves against the client's configured base address.
        var url = $"/logs/client/packages/{name}";

        // Disposing StreamContent also disposes packageStream, so the caller's stream cannot be
        // read again after SendAsync returns.
        using var content = new StreamContent(packageStream);
        using var message = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = content
        };

        message.Headers.Authorization = BasicAuthenticationHeader.Create(Username, Password);

        using (var httpClient = CreateHttpClient())
        {
            using var response = await httpClient.SendAsync(message, cancellationToken);
            response.EnsureSuccessStatusCode();
        }
    }

    private HttpClient CreateHttpClient()
    {
        return _httpClientFactory.CreateClient(FilesStorageLogsClient.NAME);
    }
}
