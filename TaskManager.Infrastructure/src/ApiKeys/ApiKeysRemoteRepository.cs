/*
 * Creates a named API key for the scoped user by posting to the api-keys endpoint and returns the
 * key string from the JSON response, using the client registered by ApiKeysRepositoryHttpClient.
 */
using System.Net;
using Newtonsoft.Json;
using TaskManager.Application;
using TaskManager.Common.ApiVersioning;
using TaskManager.Infrastructure.Http;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.ApiKeys;

public class ApiKeysRemoteRepository : IApiKeysRemoteRepository
{
    private readonly UserProfile _scopeUser;
    private readonly IHttpClientFactory _httpClientFactory;

    public ApiKeysRemoteRepository(UserProfile scopeUser, IHttpClientFactory httpClientFactory)
    {
        _scopeUser = scopeUser;
        _httpClientFactory = httpClientFactory;
    }

    public async Task<string> GenerateApiKey(string keyName)
    {
        string uri = "api-keys";
        using var httpClient = CreateHttpClient();
        using var response = await httpClient.PostAsync(uri, new JsonContent(new { keyName }), _scopeUser);
        // A 412 becomes an UnsupportedApiVersion exception; any other failure throws
        // HttpRequestException from EnsureSuccessStatusCode.
        if (response.StatusCode == HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion();
        }

        response.EnsureSuccessStatusCode();
        // Newtonsoft matches the ApiKey property case-insensitively, so a field named apiKey binds
        // as well.
        var result = JsonConvert.DeserializeObject<ApiKeyResponse>(await response.Content.ReadAsStringAsync());
        return result.ApiKey;
    }

    private HttpClient CreateHttpClient()
    {
        return _httpClientFactory.CreateClient(ApiKeysRepositoryHttpClient.NAME);
    }
}
