/*
 * Runs a local ASP.NET Core server on a free loopback port that plays the central server: it has a
 * SignalR heartbeat hub and a streams/heads route that records each request it receives. The tests
 * send a streams heads query through RemoteEventStreamsHeads, once with the full message handler
 * pipeline registered and once with a bare named client, then check what the route recorded. The
 * third test stops and restarts the static ServerMonitor. With the full pipeline, UntilOnline must
 * see the heartbeat report the server online before the query is sent.
 */
using System.IO.Compression;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Networking;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.Infrastructure;

public class RemoteEventStreamsHttpClientTests
{
    /// <summary>
    /// The central server's heartbeat hub: every connection gets a pulse, so the client sees the server online.
    /// </summary>
    private class HeartbeatHub : Hub
    {
        public override Task OnConnectedAsync() => Clients.Caller.SendAsync("Pulse");
    }

    /// <param name="Finished">A gzip body ends with its trailer (the length of what it holds); a plain one always counts.</param>
    private record ReceivedRequest(string Method, string Path, string Authorization, string CorrelationId, string ContentType, string Body, bool Finished);

    /// <summary>
    /// ApiVersion is what the first test expects to find as "v=1.0" in the request's content type.
    /// </summary>
    private class Configuration(Uri baseAddress) : IConfigureRemoteEventStreams
    {
        public Uri BaseAddress { get; } = baseAddress;
        public string ApiVersion => "1.0";
    }

    /// <summary>
    /// Value is the header value the first test expects to see in X-PING-CORRELATIONID.
    /// </summary>
    private class Token : IStateChangeCorrelationToken
    {
        public string Value => "correlation-1";
        public override string ToString() => Value;
    }

    /// <summary>
    /// Services the client must not need for a signed-in user whose request succeeds: any call fails the test.
    /// </summary>
    public class NotExpected<T> : DispatchProxy
    {
        public static T Create() => DispatchProxy.Create<T, NotExpected<T>>();

        /// <summary>
        /// Every member of T goes through Invoke, so the first call to any of them throws, naming
        /// the interface and the member.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            throw new InvalidOperationException($"{typeof(T).Name}.{targetMethod.Name} was not expected to be called");
    }

    /// <summary>
    /// Builds and starts the server. The returned list fills as the client posts, so tests read it
    /// after their call returns.
    /// </summary>
    private static async Task<(WebApplication Server, Uri Address, List<ReceivedRequest> Requests)> StartServer()
    {
        var requests = new List<ReceivedRequest>();
        var builder = WebApplication.CreateBuilder();
        // Port 0 lets the operating system pick a free port, so the actual address is only known
        // after start.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        builder.Services.AddSignalR();
        var app = builder.Build();
        app.MapHub<HeartbeatHub>("server/heartbeat");
        app.MapPost("streams/heads", async (HttpRequest request) =>
        {
            // The raw bytes are kept so the gzip trailer can be checked against the decompressed
            // length below.
            var raw = new MemoryStream();
            await request.Body.CopyToAsync(raw);
            var bytes = raw.ToArray();
            // A content type that names gzip is the only sign of compression checked here; any
            // other body is read as plain UTF-8.
            var gzipped = request.ContentType?.Contains("gzip") == true;
            Stream body = new MemoryStream(bytes);
            if (gzipped)
                body = new GZipStream(body, CompressionMode.Decompress);
            var plain = new MemoryStream();
            await body.CopyToAsync(plain);
            var text = System.Text.Encoding.UTF8.GetString(plain.ToArray());
            // Gzip's last four bytes hold the uncompressed length (modulo 2^32), so a body cut off
            // before its trailer fails the match. For example, a 30-byte JSON body must end with
            // 30 as its final int. A gzip body under four bytes counts as unfinished.
            var finished = !gzipped || (bytes.Length >= 4 && BitConverter.ToInt32(bytes, bytes.Length - 4) == plain.Length);
            // Locked because requests can be handled on other threads than the test that reads the
            // list.
            lock (requests)
                requests.Add(new ReceivedRequest(request.Method, request.Path, request.Headers.Authorization,
                    request.Headers["X-PING-CORRELATIONID"], request.ContentType, text, finished));
            // Answers with an empty JSON object, which the client turns into no changed streams,
            // as the first test asserts with Assert.Empty.
            return Results.Text("{}", "application/json");
        });
        await app.StartAsync();
        // Takes the first address the server bound, including the chosen port. The trailing slash
        // added below makes relative paths such as streams/heads append to it.
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return (app, new Uri(address + "/"), requests);
    }

    /// <summary>
    /// Polls the heartbeat check every 100 ms. Any result other than true keeps it waiting, and
    /// after 30 seconds the assertion fails the test.
    /// </summary>
    private static async Task UntilOnline(Uri address)
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (await ServerMonitor.CheckIsOnline(address, NullLoggerFactory.Instance, new DefaultSystemWebHttpProxy()) != true)
        {
            Assert.True(DateTime.UtcNow < deadline, "the heartbeat did not report the local server online");
            await Task.Delay(100);
        }
    }

    [Fact]
    public async Task StreamsHeads_ArePostedToTheCentralServer_WithTheUsersTokenCorrelationAndApiVersion()
    {
        var (server, address, requests) = await StartServer();
        await using var _ = server;

        // Registers the client's message handlers and their dependencies by hand. The three
        // NotExpected services make any profile lookup, refresh or revoke fail the test.
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        services.AddSingleton<IConfigureRemoteEventStreams>(new Configuration(address));
        services.AddSingleton<ISystemWebProxy, DefaultSystemWebHttpProxy>();
        services.AddSingleton(NotExpected<IUserProfilesService>.Create());
        services.AddSingleton(NotExpected<IRefreshUserAccessToken>.Create());
        services.AddSingleton(NotExpected<IRevokeUserAccessToken>.Create());
        services.AddTransient<UserAuthorizationHttpMessageHandler>();
        services.AddTransient<RevokeForbiddenAccessTokenHttpMessageHandler>();
        services.AddTransient<AppendApplicationNameHttpMessageHandler>();
        services.AddTransient<AppendInstanceIdHttpMessageHandler>();
        services.AddTransient<OfflineServerHttpMessageHandler>();
        services.AddTransient<RemoteEventStreamsSupportedApiVersionHttpMessageHandler>();
        services.AddTransient<UnsupportedApiVersionHttpMessageHandler>();
        services.AddRemoteEventStreamsHttpClient();
        var provider = services.BuildServiceProvider();

        // The client refuses to send until the heartbeat has reported the server online.
        await UntilOnline(address);

        // The access token expires an hour from now. With the refresh service set to fail, the
        // client must send it unchanged, and the header is expected as "Bearer access-token".
        var profile = new UserProfile(new Id<User>("user-1"), "User", Path.GetTempPath(), "", "access-token", "refresh-token", "Bearer", DateTime.UtcNow.AddHours(1));
        var heads = new RemoteEventStreamsHeads(provider.GetRequiredService<IHttpClientFactory>(), profile);

        // Sends an empty local state with partition size 50, which must show up in the posted JSON
        // as "PartitionSize":50.
        var changes = await heads.GetStreamsChangeStatus(new LocalStreamsState(50, new Dictionary<IMapEventStream, LocalStreamState>()), new Token(), CancellationToken.None);

        Assert.Empty(changes);
        var request = Assert.Single(requests);
        Assert.Equal(("POST", "/streams/heads", "Bearer access-token", "correlation-1"), (request.Method, request.Path, request.Authorization, request.CorrelationId));
        Assert.Contains("v=1.0", request.ContentType);
        Assert.Contains("\"PartitionSize\":50", request.Body);
    }

    [Fact]
    public async Task StreamsHeads_GzipBody_IsFinishedBeforeItIsSent()
    {
        var (server, address, requests) = await StartServer();
        await using var _ = server;
        var services = new ServiceCollection();
        // Only the base address is set on the named client, so none of the handlers registered in
        // the first test run here, and no heartbeat wait comes before the call.
        services.AddHttpClient(RemoteEventStreamsHttpClient.NAME, client => client.BaseAddress = address);
        var profile = new UserProfile(new Id<User>("user-1"), "User", Path.GetTempPath(), "", "access-token", "refresh-token", "Bearer", DateTime.UtcNow.AddHours(1));
        var heads = new RemoteEventStreamsHeads(services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>(), profile);

        await heads.GetStreamsChangeStatus(new LocalStreamsState(50, new Dictionary<IMapEventStream, LocalStreamState>()), new Token(), CancellationToken.None);

        var request = Assert.Single(requests);
        Assert.Contains("gzip", request.ContentType);
        // Finished comes from the trailer check in StartServer's route.
        Assert.True(request.Finished, "the gzip body was sent without its trailer");
    }

    [Fact]
    public async Task ServerMonitor_StoppedAndStartedAgain_SeesTheServerOnlineAgain()
    {
        var (server, address, _) = await StartServer();
        await using var _ = server;
        await UntilOnline(address);

        // Stops and then starts the static ServerMonitor. The second wait passes only if the
        // restarted monitor reports the server online again within 30 seconds.
        ServerMonitor.Stop();
        ServerMonitor.Start();

        await UntilOnline(address);
    }
}
