/*
 * Lets only one caller hold the CES communication lock at a time. Each acquire takes the single
 * slot of a SemaphoreSlim and returns a handle whose Dispose gives the slot back. The blocking
 * method waits until the slot frees or the token is cancelled. The try methods give up on timeout
 * or cancellation and return false with a null handle.
 */
using System;
using System.Threading;

namespace TaskManager.Infrastructure.Synchronization.SynchronizationLimits;

public sealed class CesSingleOperationLimit : ILimitCesOperations, IDisposable
{
	private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
	
	/// <inheritdoc />
	public IDisposable AcquireCommunicationLock(CancellationToken cancellationToken)
	{
		// Unlike the try methods, cancellation here is not caught and surfaces as
		// OperationCanceledException.
		this._semaphoreSlim.Wait(cancellationToken);
		
		return new SemaphoreSlimDisposable(this._semaphoreSlim);
	}

	/// <inheritdoc />
	public bool TryAcquireCommunicationLock(CancellationToken cancellationToken, out IDisposable acquiredLock)
	{
		// A zero timeout only tests whether the slot is free and returns at once without waiting.
		return this.TryAcquireCommunicationLock(TimeSpan.Zero, cancellationToken, out acquiredLock);
	}

	/// <inheritdoc />
	public bool TryAcquireCommunicationLock(TimeSpan timeout, CancellationToken cancellationToken, out IDisposable acquiredLock)
	{
		try
		{
			if (this._semaphoreSlim.Wait(timeout, cancellationToken))
			{
				acquiredLock = new SemaphoreSlimDisposable(this._semaphoreSlim);
				return true;
			}

			acquiredLock = null;
			return false;
		}
		catch (OperationCanceledException)
		{
			acquiredLock = null;
			return false;
		}
	}

	/// <inheritdoc />
	public void Dispose()
	{
		this._semaphoreSlim?.Dispose();
	}

	private class SemaphoreSlimDisposable : IDisposable
	{
		private readonly SemaphoreSlim _semaphoreSlim;

		public SemaphoreSlimDisposable(SemaphoreSlim semaphoreSlim)
		{
			this._semaphoreSlim = semaphoreSlim;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			// Dispose each handle exactly once: this semaphore's maximum count is 1, and releasing
			// it while it is already full throws SemaphoreFullException.
			this._semaphoreSlim.Release(1);
		}
	}
}
