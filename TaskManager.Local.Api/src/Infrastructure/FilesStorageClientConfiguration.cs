/*
 * Supplies one files-storage base address, read from the files_storage:base_address setting, to
 * both client configuration interfaces it implements.
 */
using Microsoft.Extensions.Configuration;
using TaskManager.Infrastructure.FilesStorage;
using TaskManager.LogsCollector.Transport;

namespace TaskManager.Local.Api.Infrastructure
{
    public class FilesStorageClientConfiguration : IConfigurationFilesStorageClient, IConfigureFilesStorageLogsClient
    {
        public FilesStorageClientConfiguration(IConfiguration configuration)
        {
            // A missing setting passes null to the Uri constructor, which then throws
            // ArgumentNullException.
            BaseAddress = new Uri(configuration.GetValue<string>("files_storage:base_address")!);
        }

        public Uri BaseAddress { get; }
    }
}
