/*
 * Internal factory for the synchronization loop ILogger, visible only inside its own assembly.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Synchronization;

internal interface ICreateSynchronizationLoopLogger
{
    ILogger Create();
}
