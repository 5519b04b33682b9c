/*
 * Supplies the base address used by the named files-storage HttpClient.
 */
using System;

namespace TaskManager.LogsCollector.Transport;

public interface IConfigureFilesStorageLogsClient
{
    public Uri BaseAddress { get; }
}
