/*
 * Declares a named SQL job that runs asynchronously on a caller-supplied IDbConnection with
 * cancellation. It also exposes a repeat interval, flags that choose whether success or failure is
 * reported, and an IsRunning flag.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.SqlJobs
{
    public interface ISqlJob
    {
        string Name { get; }

        Task ExecuteAsync(IDbConnection db, CancellationToken cancellationToken);

        TimeSpan RepeatsEvery { get; }

        bool NotifyAfterSuccessExecution { get; }

        bool NotifyAfterFailedExecution { get; }

        bool IsRunning { get; }
    }
}
