/*
 * Exposes one read-only base Uri for configuring a files-storage client.
 */
using System;

namespace TaskManager.Infrastructure.FilesStorage;

public interface IConfigurationFilesStorageClient
{
    Uri BaseAddress { get; }
}
