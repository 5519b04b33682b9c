/*
 * Checks that the files storage logs client reports a rejected upload as an exception. The client
 * is built from a service collection with a fixed base address and a message handler that answers
 * 401 to every request, so nothing leaves the process.
 */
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

    private class RejectingHandler : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.Unauthorized));
    }

    private static ILogsPackagesClient CreateClient(HttpMessageHandler handler)
    {
        var services = new ServiceCollection();
        services.AddSingleton<IConfigureFilesStorageLogsClient, Configuration>();
        // ConfigurePrimaryHttpMessageHandler puts the given handler under the HTTP client that
        // AddFilesStorageLogsClient registers, and the factory then hands that client to
        // FilesStorageLogsPackagesClient.
        services.AddFilesStorageLogsClient().ConfigurePrimaryHttpMessageHandler(() => handler);
        return new FilesStorageLogsPackagesClient(services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>());
    }

    [Fact]
    public async Task SendAsync_ThrowsWhenServerRejectsPackage()
    {
        // The package name and the few bytes of content are arbitrary; only the 401 answer drives
        // the outcome.
        await Assert.ThrowsAsync<HttpRequestException>(() =>
            CreateClient(new RejectingHandler()).SendAsync("pkg", new MemoryStream("zip"u8.ToArray()), CancellationToken.None));
    }
}
