/*
 * Registers a named HttpClient under NAME. Its base address is read from the registered
 * IConfigureFilesStorageLogsClient each time a client is created, and its timeout is 30 minutes.
 * FilesStorageLogsPackagesClient requests its client under the same name.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace TaskManager.LogsCollector.Transport;

public static class FilesStorageLogsClient
{
    public const string NAME = nameof(FilesStorageLogsClient);

    public static IHttpClientBuilder AddFilesStorageLogsClient(this IServiceCollection services)
    {
        return services.AddHttpClient(NAME)
            .ConfigureHttpClient((container, client) =>
            {
                var configuration = container.GetService<IConfigureFilesStorageLogsClient>();
                client.BaseAddress = configuration.BaseAddress;
                client.Timeout = TimeSpan.FromMinutes(30);
            });
    }
}
