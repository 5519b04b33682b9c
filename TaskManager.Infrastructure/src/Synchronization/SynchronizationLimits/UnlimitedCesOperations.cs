/*
 * Meets the same lock contract with no limit at all. Every acquire succeeds at once, whatever the
 * timeout or token, and returns a handle whose Dispose does nothing, so callers can use one
 * disposal pattern with or without a limit.
 */
using System;
using System.Threading;

namespace TaskManager.Infrastructure.Synchronization.SynchronizationLimits;

public class UnlimitedCesOperations : ILimitCesOperations
{
	/// <inheritdoc />
	public IDisposable AcquireCommunicationLock(CancellationToken cancellationToken)
	{
		return new EmptyDisposable();
	}
	
	public bool TryAcquireCommunicationLock(CancellationToken cancellationToken, out IDisposable disposable)
	{
		disposable = new EmptyDisposable();
		return true;
	}
	
	public bool TryAcquireCommunicationLock(TimeSpan timeout, CancellationToken cancellationToken, out IDisposable disposable)
	{
		disposable = new EmptyDisposable();
		return true;
	}

	private class EmptyDisposable : IDisposable
	{
		/// <inheritdoc />
		public void Dispose()
		{
		}
	}
}
