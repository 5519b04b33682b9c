using System.Net;
using Microsoft.Extensions.DependencyInjection;
using TaskManager.LogsCollector.Transport;
using Xunit;

namespace TaskManager.Tests.Programs;

public class LogsPackagesClientTests
{
    private class Configuration : IConfigureFilesStorageLogsClient
    {
        public Uri BaseAddress { get; } = new("http://files-storage.test");
    }

    private class RecordingHandler(HttpStatusCode status) : HttpMessageHandler
    {
        public readonly List<(string Url, string Body)> Requests = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add((request.RequestUri!.ToString(), await request.Content!.ReadAsStringAsync(cancellationToken)));
            return new HttpResponseMessage(status);
        }
    }

    private static ILogsPackagesClient CreateClient(RecordingHandler handler)
    {
        var services = new ServiceCollection();
        services.AddSingleton<IConfigureFilesStorageLogsClient, Configuration>();
        services.AddFilesStorageLogsClient().ConfigurePrimaryHttpMessageHandler(() => handler);
        return new FilesStorageLogsPackagesClient(services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>());
    }

    [Fact]
    public async Task SendAsync_PostsPackageUnderItsName_AndThrowsWhenServerRejectsIt()
    {
        var accepting = new RecordingHandler(HttpStatusCode.OK);
        await CreateClient(accepting).SendAsync("pkg", new MemoryStream("zip"u8.ToArray()), CancellationToken.None);
        Assert.Equal(("http://files-storage.test/logs/client/packages/pkg", "zip"), Assert.Single(accepting.Requests));

        var rejecting = new RecordingHandler(HttpStatusCode.Unauthorized);
        await Assert.ThrowsAsync<HttpRequestException>(() =>
            CreateClient(rejecting).SendAsync("pkg", new MemoryStream("zip"u8.ToArray()), CancellationToken.None));
    }
}
