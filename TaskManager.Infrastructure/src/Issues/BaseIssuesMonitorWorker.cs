/*
 * Runs a periodic job on a dedicated thread: Start creates the thread and a fresh cancellation
 * source, and Run calls the subclass's PerformCycle for as long as CanRun allows. The first pass
 * runs at once; later passes wait out the cycle duration, and a cancellation signal ends the loop
 * instead. Stop cancels, waits up to 30 seconds for the thread and interrupts it if it has not
 * finished. Start and Stop share one lock, and a Start on a running worker stops the old thread
 * first.
 */
using System;
using System.Threading;
using Autofac;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Messaging;

namespace TaskManager.Infrastructure.Issues;

public abstract class BaseIssuesMonitorWorker
{
	private TimeSpan _cycleDuration;

	protected readonly ILogger Logger;

	private readonly object _syncRoot;
	private Thread _synchronizationThread;
	private CancellationTokenSource _cancellationToken;
	private readonly AutoResetEvent _firstRun;

	public BaseIssuesMonitorWorker(ILogger logger, TimeSpan cycleDuration)
	{
		Logger = logger;

		_cycleDuration = cycleDuration;

		_syncRoot = new object();
		// Starts signalled, so the first CanRun call returns at once and, being auto-reset,
		// consumes it; nothing sets it again, so after a restart the first pass waits a full
		// cycle.
		_firstRun = new AutoResetEvent(true);
	}

	public void Start()
	{
		Logger.LogTrace("Received worker start command");

		lock (_syncRoot)
		{
			Logger.LogTrace("Starting worker");

			if (_synchronizationThread != null)
			{
				Logger.LogWarning("Worker already running, stopping it first");

				Stop();
			}

			Logger.LogDebug("Creating thread");
			_synchronizationThread = new Thread(Run);
			_cancellationToken = new CancellationTokenSource();
			Logger.LogDebug("Thread created");

			Logger.LogTrace("Starting thread");

			_synchronizationThread.Start();
		}

		Logger.LogInformation("Synchronization worker started");
	}

	/// <summary>
	/// Holds the UTC time captured just before a pass began, and is written only when that pass
	/// completed without throwing; it is null until the first successful pass.
	/// </summary>
	protected DateTime? LastCycleUtcDate;

	protected abstract void PerformCycle(CancellationToken cancellationToken);

	public void Stop()
	{
		Logger.LogTrace("Received worker stop command");

		lock (_syncRoot)
		{
			Logger.LogTrace("Stopping worker");

			if (_synchronizationThread == null)
			{
				Logger.LogWarning("Worker already stopped");

				return;
			}

			Logger.LogDebug("Setting cancellation token");
			_cancellationToken.Cancel();

			Logger.LogDebug("Joining thread");
			bool gracefullyJoined = _synchronizationThread.Join(TimeSpan.FromSeconds(30));

			if (!gracefullyJoined)
			{
				Logger.LogWarning("Thread didn't gracefully join, aborting");

				_synchronizationThread.Interrupt();
			}

			_synchronizationThread = null;
		}

		Logger.LogInformation("Synchronization worker stopped");
	}

	private void Run()
	{
		while (CanRun())
		{
			try
			{
				Logger.LogTrace("Running monitor loop");

				DateTime nowUtc = DateTime.UtcNow;

				Logger.LogTrace("Performing monitor actions");

				PerformCycle(_cancellationToken.Token);

				Logger.LogTrace("Monitor actions performed");

				LastCycleUtcDate = nowUtc;

				Logger.LogTrace("Monitor loop finished");
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Monitor loop error");
			}
		}
	}

	private bool CanRun()
	{
		int result = WaitHandle.WaitAny(new WaitHandle[] { _firstRun, _cancellationToken.Token.WaitHandle }, _cycleDuration);

		// Index 0 is the first-run event and WaitTimeout means a cycle elapsed, both of which
		// allow a pass; index 1, the cancellation handle, returns false and ends Run.
		return result == 0 || result == WaitHandle.WaitTimeout;
	}
}
