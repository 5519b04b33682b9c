/*
 * Registers the named HttpClient used for file storage uploads, reading its base address from
 * configuration when a client is created and attaching the user authorization handler.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using TaskManager.Infrastructure.Auth;

namespace TaskManager.Infrastructure.FilesStorage;

public static class FilesStorageClient
{
    public const string NAME = "FilesStorageClient";
    
    public static IHttpClientBuilder AddFilesStorageClient(this IServiceCollection services)
    {
        return services.AddHttpClient(NAME)
            .ConfigureHttpClient((container, client) =>
            {
                var config = container.GetService<IConfigurationFilesStorageClient>();
                client.BaseAddress = config.BaseAddress;
                // Ten minutes bounds each whole request, including streaming a large upload body.
                client.Timeout = TimeSpan.FromMinutes(10);
            }).AddHttpMessageHandler<UserAuthorizationHttpMessageHandler>();
    }
}
