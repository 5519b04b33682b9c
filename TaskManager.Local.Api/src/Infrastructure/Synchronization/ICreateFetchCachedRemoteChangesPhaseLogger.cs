/*
 * Factory contract returning a logger for the fetch-cached-remote-changes synchronization phase.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

public interface ICreateFetchCachedRemoteChangesPhaseLogger
{
    ILogger Create();
}
