using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Networking;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;
using TaskManager.LogsCollector.Transport;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.CentralServer;

/// <summary>
/// The central server stand-in (stubs/CentralServer) started in-process on a free 127.0.0.1 port,
/// driven by 013's own clients: RemoteBatchEventStream, RemoteEventStreamsHeads and
/// RemoteEventsListService over the RemoteEventStreamsHttpClient registration with its handlers,
/// and 003's logs packages client.
/// </summary>
public class CentralServerStandInTests : IAsyncLifetime
{
    public class Chore;

    [EventName("chore-titled")]
    public class ChoreTitled : DomainEvent
    {
        public string Title { get; set; } = "";
    }

    private class ChoresMapper : EventStreamMapper<Chore>
    {
        public ChoresMapper() => HasName("chores");
    }

    private record RemoteEventStreams(Uri BaseAddress, string ApiVersion) : IConfigureRemoteEventStreams;

    private record CorrelationToken(string Value) : IStateChangeCorrelationToken;

    private class ServerObserver(Uri address) : IMonitorRemoteEventsServer
    {
        public Task<bool?> IsOnline() => ServerMonitor.CheckIsOnline(address, NullLoggerFactory.Instance, Unused<ISystemWebProxy>());
    }

    private record LogsClientConfiguration(Uri BaseAddress) : IConfigureFilesStorageLogsClient;

    /// <summary>
    /// A collaborator the handlers hold but call only on 401, 403 or 412, which don't happen here.
    /// </summary>
    public class UnusedProxy : DispatchProxy
    {
        protected override object Invoke(MethodInfo? targetMethod, object?[]? args) =>
            throw new NotSupportedException(targetMethod?.Name);
    }

    private static T Unused<T>() where T : class => DispatchProxy.Create<T, UnusedProxy>();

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

    private async Task<UserProfile> SignIn(string email)
    {
        using var response = await _http.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["client_id"] = "desktop", ["grant_type"] = "password", ["username"] = email, ["password"] = "any",
        }));
        var auth = JObject.Parse(await response.Content.ReadAsStringAsync());
        return new UserProfile(new Id<TaskManager.Domain.Users.User>((string)auth["user_id"]!), email, _storage, "", (string)auth["access_token"]!,
            (string)auth["refresh_token"]!, (string)auth["token_type"]!, DateTime.UtcNow.AddHours(1));
    }

    private async Task<IHttpClientFactory> RemoteEventStreamsClients()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        services.AddSingleton<IConfigureRemoteEventStreams>(new RemoteEventStreams(_http.BaseAddress!, "16.0"));
        services.AddSingleton(Unused<IRefreshUserAccessToken>());
        services.AddSingleton(Unused<IRevokeUserAccessToken>());
        services.AddSingleton(Unused<IUserProfilesService>());
        services.AddSingleton(Unused<ISystemWebProxy>());
        services.AddTransient<UserAuthorizationHttpMessageHandler>();
        services.AddTransient<RevokeForbiddenAccessTokenHttpMessageHandler>();
        services.AddTransient<AppendApplicationNameHttpMessageHandler>();
        services.AddTransient<AppendInstanceIdHttpMessageHandler>();
        services.AddTransient<OfflineServerHttpMessageHandler>();
        services.AddTransient<RemoteEventStreamsSupportedApiVersionHttpMessageHandler>();
        services.AddTransient<UnsupportedApiVersionHttpMessageHandler>();
        services.AddRemoteEventStreamsHttpClient();

        // OfflineServerHttpMessageHandler lets requests through once the heartbeat hub's first
        // pulse has reported the server online.
        for (var i = 0; i < 100 && await ServerMonitor.CheckIsOnline(_http.BaseAddress!, NullLoggerFactory.Instance, Unused<ISystemWebProxy>()) != true; i++)
            await Task.Delay(100);
        return services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
    }

    private static LocalStreamsState LocalState(IMapEventStream mapper, params StreamHead[] heads)
    {
        using var stamp = new Md5StreamPartitionStampCalculator();
        foreach (var head in heads)
            stamp.AppendStreamHead(head);
        return new LocalStreamsState(25, new Dictionary<IMapEventStream, LocalStreamState>
        {
            [mapper] = new([new StreamHeadsPartition(1, stamp.Stamp, heads)]),
        });
    }

    [Fact]
    public async Task PushedEvents_AreAnnounced_MoveTheStreamHead_AndComeBackByVersionRange_WhileStaleVersionsConflict()
    {
        var user = await SignIn("ann@example.test");
        var accepted = new TaskCompletionSource();
        await using var monitor = new HubConnectionBuilder()
            .WithUrl(_app.Urls.Single() + "/notifications/eventsStreams", o => o.AccessTokenProvider = () => Task.FromResult<string?>(user.AccessToken))
            .Build();
        monitor.On("EventsAccepted", () => accepted.TrySetResult());
        await monitor.StartAsync();

        var clients = await RemoteEventStreamsClients();
        var registry = EventsTypesRegistryBuilder.Build([typeof(ChoreTitled)], _ => { });
        var token = new CorrelationToken("sync-1");
        var streamId = new Id<Chore>("1001");
        CommandEventsStream Push(int version, params string[] titles) =>
            new(streamId, "chores", "chores", titles.Select(t => new ChoreTitled { Title = t }).ToList(), version, version + titles.Length);

        var push = new RemoteBatchEventStream(clients, user, registry);
        await push.Push([Push(0, "one", "two")], token, CancellationToken.None);
        await push.Push([Push(2, "three")], token, CancellationToken.None);
        await accepted.Task.WaitAsync(TimeSpan.FromSeconds(10));
        var conflict = await Assert.ThrowsAsync<EventsStreamsVersionChanged>(() => push.Push([Push(1, "stale")], token, CancellationToken.None));
        Assert.Equal(3, Assert.Single(conflict.Errors).ExpectedUnmutatedVersion);

        var mapper = new ChoresMapper();
        var heads = new RemoteEventStreamsHeads(clients, user);
        var fromScratch = (await heads.GetStreamsChangeStatus(LocalState(mapper), token, CancellationToken.None))["chores"];
        var change = Assert.Single(fromScratch.ChangedStreamsHeads!);
        Assert.Equal(("1001", 0, 3), (change.StreamHead.StreamKey.Value, change.LocalVersion, change.RemoteVersion));
        var current = LocalState(mapper, new StreamHead(streamId, typeof(Chore), 3));
        Assert.True((await heads.GetStreamsChangeStatus(current, token, CancellationToken.None))["chores"].IsUpToDate);

        RemoteEventsListService EventsList(UserProfile profile) => new(clients, new NoRemoteEventsStreamTransaction(),
            EventStreamMappersRegistry.Create([mapper]), new ServerObserver(_http.BaseAddress!), profile, NullLoggerFactory.Instance, registry,
            new DefaultRemoteEventStreamServerUnavailableHandler());
        RequestedStreamEventsVersionRange[] range = [new() { StreamId = streamId, FromVersion = 2, ToVersion = 3 }];
        var fetched = await EventsList(user).GetEventsRanges(range, token, CancellationToken.None);
        Assert.Equal(["two", "three"], Assert.Single(fetched).Value.Cast<ChoreTitled>().Select(e => e.Title));
        Assert.Empty(await EventsList(await SignIn("bob@example.test")).GetEventsRanges(range, token, CancellationToken.None));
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
}
