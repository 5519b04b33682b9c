/*
 * Creates two loggers: one for synchronization iterations and a separate one for performance.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Synchronization;

public interface ICreateSynchronizationIterationLogger
{
    ILogger Create();

    ILogger CreatePerformanceLogger();
}
