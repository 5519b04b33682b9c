/*
 * Client for the remote requests service's database reset flow, for one user and one database
 * instance. The three calls share the path users/{userId}/db/{instanceId}/reset/ and differ only
 * in the last segment. pending-requests reads an outstanding request id. acknowledged-requests and
 * completed-requests post that id back to report the request as taken up and as done.
 */
using System.Net;
using Newtonsoft.Json;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Http;
using JsonContent = TaskManager.Infrastructure.Http.JsonContent;

namespace TaskManager.Local.Api.Maintenance.Database;

public class UserDbResetRequests
{
    private readonly IHttpClientFactory _httpClientFactory;

    public UserDbResetRequests(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<long?> GetUserDbResetRequestId(Id<User> userId, string instanceId)
    {
        using var httpClient = CreateHttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Get, $"users/{userId}/db/{instanceId}/reset/pending-requests");
        using var response = await httpClient.SendAsync(request);
        
        // Any non-200 status means no pending reset. A 200 body with a null RequestId means the
        // same.
        if (response.StatusCode != HttpStatusCode.OK)
        {
            return null;
        }

        var content = await response.Content.ReadAsStringAsync();
        var model = JsonConvert.DeserializeObject<RequestsCheckResponse>(content);
        return model.RequestId;
    }
    
    public async Task AcknowledgeRequest(Id<User> userId, long requestId, string instanceId)
    {
        using var httpClient = CreateHttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, $"users/{userId}/db/{instanceId}/reset/acknowledged-requests");
        request.Content = new JsonContent(new
        {
            RequestId = requestId
        });
        // Only a failure to complete the request throws here. An error status from the service is
        // not inspected.
        await httpClient.SendAsync(request);
    }
    
    public async Task SetDbReset(Id<User> userId, long requestId, string instanceId)
    {
        using var httpClient = CreateHttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, $"users/{userId}/db/{instanceId}/reset/completed-requests");
        request.Content = new JsonContent(new
        {
            RequestId = requestId
        });
        await httpClient.SendAsync(request);
    }
    
    /// <summary>
    /// Uses the same named client as LogsPackagesRequests, so both share its base address and
    /// message handlers.
    /// </summary>
    private HttpClient CreateHttpClient() => _httpClientFactory.CreateClient(RemoteRequestsHttpClient.NAME);

    private record RequestsCheckResponse(long? RequestId);
}
