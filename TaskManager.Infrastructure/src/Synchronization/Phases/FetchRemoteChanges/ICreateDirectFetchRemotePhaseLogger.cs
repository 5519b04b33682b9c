/*
 * Creates the ILogger for the direct remote fetch phase.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

public interface ICreateDirectFetchRemotePhaseLogger
{
    ILogger Create();
}
