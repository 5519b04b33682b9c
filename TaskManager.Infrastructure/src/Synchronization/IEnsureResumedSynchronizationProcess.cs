/*
 * Waits synchronously until synchronization resumes, bounded by a timeout and a cancellation
 * token.
 */
using System;
using System.Threading;

namespace TaskManager.Infrastructure.Synchronization;

public interface IEnsureResumedSynchronizationProcess
{
    void WaitUntilResumed(TimeSpan timeout, CancellationToken cancellationToken);
}
