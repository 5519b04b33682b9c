/*
 * Declares a communication lock. AcquireCommunicationLock returns an IDisposable handle directly.
 * The two Try overloads return a bool and pass the handle out; one of them is also bounded by a
 * TimeSpan timeout.
 */
using System;
using System.Threading;

namespace TaskManager.Infrastructure.Synchronization.SynchronizationLimits;

public interface ILimitCesOperations
{
    IDisposable AcquireCommunicationLock(CancellationToken cancellationToken);
    bool TryAcquireCommunicationLock(CancellationToken cancellationToken, out IDisposable disposable);
    bool TryAcquireCommunicationLock(
        TimeSpan timeout,
        CancellationToken cancellationToken,
        out IDisposable disposable);
}
