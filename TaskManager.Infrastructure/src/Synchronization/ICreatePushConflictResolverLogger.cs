/*
 * Creates the ILogger used for push conflict resolution.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Synchronization;

public interface ICreatePushConflictResolverLogger
{
    ILogger Create();
}
