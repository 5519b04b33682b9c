using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using TaskManager.LogsCollector.Transport;
using Xunit;

namespace TaskManager.Tests.CentralServer;

/// <summary>
/// The central server stand-in (stubs/CentralServer) started in-process on a free 127.0.0.1 port.
/// 013's Remoting clients don't compile yet, so the event streams are driven with a plain
/// HttpClient sending the same requests as RemoteBatchEventStream, RemoteEventStreamsHeads and
/// RemoteEventsListService (gzip "text/json+gzip" bodies, the same property names).
/// </summary>
public class CentralServerStandInTests : IAsyncLifetime
{
    private readonly string _storage = Directory.CreateTempSubdirectory().FullName;
    private WebApplication _app = null!;
    private HttpClient _http = null!;

    public async Task InitializeAsync()
    {
        _app = global::CentralServer.CentralServerApp.Create(["--urls", "http://127.0.0.1:0", "--storage_path", _storage]);
        await _app.StartAsync();
        _http = new HttpClient { BaseAddress = new Uri(_app.Urls.Single() + "/") };
    }

    public async Task DisposeAsync()
    {
        _http.Dispose();
        await _app.DisposeAsync();
        Directory.Delete(_storage, true);
    }

    private async Task<string> SignIn(string email)
    {
        using var response = await _http.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["client_id"] = "desktop", ["grant_type"] = "password", ["username"] = email, ["password"] = "any",
        }));
        response.EnsureSuccessStatusCode();
        return (string)JObject.Parse(await response.Content.ReadAsStringAsync())["access_token"]!;
    }

    private async Task<HttpResponseMessage> Send(HttpMethod method, string uri, string token, string json)
    {
        var body = new MemoryStream();
        await using (var gzip = new GZipStream(body, CompressionMode.Compress, leaveOpen: true))
            await gzip.WriteAsync(Encoding.UTF8.GetBytes(json));
        body.Position = 0;
        var request = new HttpRequestMessage(method, uri) { Content = new StreamContent(body) };
        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("text/json+gzip; v=16.0");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await _http.SendAsync(request);
    }

    private static string Push(int unmutatedVersion, params string[] titles) =>
        new JArray(new JObject
        {
            ["StreamName"] = "issues",
            ["Value"] = new JObject
            {
                ["StreamId"] = "1001", ["UnmutatedVersion"] = unmutatedVersion, ["MutatedVersion"] = unmutatedVersion + titles.Length,
                ["TypeDiscriminator"] = "Issue",
                ["Events"] = new JArray(titles.Select(t => new JObject { ["Type"] = "IssueTitleChanged", ["Data"] = new JObject { ["Title"] = t } })),
            },
        }).ToString();

    [Fact]
    public async Task PushedEvents_AreAnnounced_RaiseTheHead_AndComeBackByVersionRange_WhileStaleVersionsConflict()
    {
        var token = await SignIn("ann@example.test");
        var accepted = new TaskCompletionSource();
        await using var monitor = new HubConnectionBuilder()
            .WithUrl(_app.Urls.Single() + "/notifications/eventsStreams", o => o.AccessTokenProvider = () => Task.FromResult<string?>(token))
            .Build();
        monitor.On("EventsAccepted", () => accepted.TrySetResult());
        await monitor.StartAsync();

        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Put, "streams?activityId=", token, Push(0, "one", "two"))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Put, "streams?activityId=", token, Push(2, "three"))).StatusCode);
        await accepted.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var conflict = await Send(HttpMethod.Put, "streams?activityId=", token, Push(1, "stale"));
        Assert.Equal(HttpStatusCode.Conflict, conflict.StatusCode);
        Assert.Equal(3, (int)JArray.Parse(await conflict.Content.ReadAsStringAsync())[0]["ExpectedUnmutatedVersion"]!);

        var heads = JObject.Parse(await (await Send(HttpMethod.Post, "streams/heads?activityId=", token,
            "{\"PartitionSize\":25,\"StreamsPartitionsStamps\":{\"issues\":[\"stale-stamp\"]}}")).Content.ReadAsStringAsync());
        var head = heads["issues"]!["1"]!;
        Assert.Equal("Changed", (string)head["Status"]!);
        Assert.Equal(3, (int)head["StreamsHeads"]![0]!["Version"]!);

        var events = JArray.Parse(await (await Send(HttpMethod.Post, "events-list?transaction=t&activityId=", token,
            "[{\"streamId\":\"1001\",\"fromVersion\":2,\"toVersion\":3}]")).Content.ReadAsStringAsync());
        Assert.Equal("issues", (string)events[0]["streamName"]!);
        Assert.Equal(new[] { "two", "three" }, events[0]["events"]!.Select(e => (string)e["data"]!["Title"]!));

        var otherUser = await SignIn("bob@example.test");
        var othersEvents = await Send(HttpMethod.Post, "events-list?transaction=t&activityId=", otherUser, "[{\"streamId\":\"1001\",\"fromVersion\":1,\"toVersion\":3}]");
        Assert.Equal("[]", await othersEvents.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task LogsPackage_SentByTheLogsCollectorsClient_IsStoredAndDownloadable()
    {
        var services = new ServiceCollection();
        services.AddSingleton<IConfigureFilesStorageLogsClient>(new LogsClientConfiguration(_http.BaseAddress!));
        services.AddFilesStorageLogsClient();
        var client = new FilesStorageLogsPackagesClient(services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>());

        await client.SendAsync("package-1.zip", new MemoryStream("zip bytes"u8.ToArray()), CancellationToken.None);

        var download = new HttpRequestMessage(HttpMethod.Get, "logs/client/packages/package-1.zip");
        download.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String("logs-collector:any"u8.ToArray()));
        Assert.Equal("zip bytes", await (await _http.SendAsync(download)).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, (await _http.GetAsync("logs/client/packages/package-1.zip")).StatusCode);
    }

    private record LogsClientConfiguration(Uri BaseAddress) : IConfigureFilesStorageLogsClient;
}
