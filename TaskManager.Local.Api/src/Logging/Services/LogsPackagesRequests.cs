/*
 * Talks to the remote requests service about log package requests, using the named
 * RemoteRequestsHttpClient. GetLogsPackageRequestId asks whether a request is pending for a
 * profile. AcknowledgeRequest reports that a request was taken up under a package name.
 * SetPackageSent reports that package as completed.
 */
using System.Net;
using Newtonsoft.Json;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Http;
using JsonContent = TaskManager.Infrastructure.Http.JsonContent;
using TaskManager.Infrastructure.Net.Http;
using TaskManager.Local.Api.Maintenance;

namespace TaskManager.Local.Api.Logging.Services;

public class LogsPackagesRequests
{
    private readonly IHttpClientFactory _httpClientFactory;

    public LogsPackagesRequests(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<long?> GetLogsPackageRequestId(UserProfile profile)
    {
        using var httpClient = CreateHttpClient();
        // The relative path resolves against the base address configured for the named client.
        using var request = new HttpRequestMessage(HttpMethod.Get, $"users/{profile.UserId}/logs/pending-requests");
        request.SetUserProfile(profile);
        using var response = await httpClient.SendAsync(request);
        
        // Any status other than 200, such as 204 or an error code, counts as no pending request.
        if (response.StatusCode != HttpStatusCode.OK)
        {
            return null;
        }

        var content = await response.Content.ReadAsStringAsync();
        var model = JsonConvert.DeserializeObject<RequestsCheckResponse>(content);
        // A 200 response whose body has a null or missing RequestId also yields null.
        return model.RequestId;
    }
    
    public async Task AcknowledgeRequest(Id<User> userId, long requestId, string packageName)
    {
        using var httpClient = CreateHttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, $"users/{userId}/logs/acknowledged-requests");
        request.Content = new JsonContent(new
        {
            RequestId = requestId,
            PackageName = packageName
        });
        // The response status is not inspected. SendAsync throws only when the request cannot be
        // completed, not on an error status.
        await httpClient.SendAsync(request);
    }
    
    public async Task SetPackageSent(Id<User> userId, string packageName)
    {
        using var httpClient = CreateHttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, $"users/{userId}/logs/completed-requests");
        request.Content = new JsonContent(new
        {
            PackageName = packageName
        });
        // As with AcknowledgeRequest, only a failed send throws. The caller uses that to decide
        // whether to remove the shipment.
        await httpClient.SendAsync(request);
    }
    
    private HttpClient CreateHttpClient() => _httpClientFactory.CreateClient(RemoteRequestsHttpClient.NAME);

    private record RequestsCheckResponse(long? RequestId);
}
