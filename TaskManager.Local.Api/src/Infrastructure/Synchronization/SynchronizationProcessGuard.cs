/*
 * A single process-wide gate for synchronization: it starts closed, Paused closes it, Resumed
 * opens it, and WaitUntilResumed blocks the caller until it opens, the timeout passes or the token
 * is cancelled.
 */
using System;
using System.Threading;
using TaskManager.Infrastructure.Synchronization;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

class SynchronizationProcessGuard : IEnsureResumedSynchronizationProcess, IObserveSynchronizationProcess
{
    public static readonly SynchronizationProcessGuard Instance = new SynchronizationProcessGuard();

    private readonly ManualResetEventSlim _resumedHandle;

    private SynchronizationProcessGuard()
    {
        _resumedHandle = new ManualResetEventSlim(false);
    }

    public void WaitUntilResumed(TimeSpan timeout, CancellationToken cancellationToken)
    {
        if (_resumedHandle.IsSet)
            return;

        // A timeout returns without error, so callers continue either way; a cancelled token
        // throws OperationCanceledException.
        _resumedHandle.Wait(timeout, cancellationToken);
    }

    public void Paused()
    {
        _resumedHandle.Reset();
    }
    public void Resumed()
    {
        _resumedHandle.Set();
    }
}
