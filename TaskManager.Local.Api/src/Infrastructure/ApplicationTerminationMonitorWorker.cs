/*
 * Watches a parent process, whose id comes from the parent:pid setting, on a dedicated thread, and
 * asks the host to stop the application once that process exits or can't be monitored. Start and
 * Stop serialize on one lock. Start first stops a thread that is already running, and it assigns a
 * fresh cancellation source before the new thread begins, because Run reads that source through
 * CanRun. Stop cancels the source, waits up to 15 seconds for the thread, then interrupts it. All
 * log output goes through the nested Log class's cached message delegates.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace TaskManager.Local.Api.Infrastructure
{
	public class ApplicationTerminationMonitorWorker
	{
		private readonly IConfiguration _configuration;
		private readonly IHostApplicationLifetime _hostApplicationLifetime;
		private readonly ILogger _logger;
		/// <summary>
		/// Guards _synchronizationThread and _cancellationToken against concurrent Start and Stop
		/// calls.
		/// </summary>
		private readonly object _syncRoot;

		/// <summary>
		/// Created signaled so the first CanRun check passes at once. Being auto-reset, that wait
		/// consumes the signal, and later checks rely on timeouts instead. Nothing sets it again,
		/// so a restarted thread starts on the timeout path.
		/// </summary>
		private readonly AutoResetEvent _firstRun;
		private Thread? _synchronizationThread;
		private CancellationTokenSource? _cancellationToken;

		public ApplicationTerminationMonitorWorker(IConfiguration configuration,
			IHostApplicationLifetime hostApplicationLifetime, ILoggerFactory loggerFactory)
		{
			_configuration = configuration;
			_hostApplicationLifetime = hostApplicationLifetime;
			_syncRoot = new object();
			_logger = loggerFactory.CreateLogger(nameof(ApplicationTerminationMonitorWorker));
			_firstRun = new AutoResetEvent(true);
		}

		public void Start()
		{
			Log.WorkerStartCommandReceived(_logger);

			lock (_syncRoot)
			{
				Log.StartingWorker(_logger);

				// Stop takes the same lock again from inside this block; a C# lock is reentrant
				// for the thread that owns it, so this does not deadlock.
				if (_synchronizationThread != null)
				{
					Log.WorkerAlreadyRunning(_logger);
					Stop();
				}

				_synchronizationThread = new Thread(Run);
				// Must be assigned before the thread starts below, because the new thread's first
				// CanRun call dereferences it.
				_cancellationToken = new CancellationTokenSource();

				_synchronizationThread.Start();
			}

			Log.WorkerStarted(_logger);
		}

		public void Stop()
		{
			Log.WorkerStopCommandReceived(_logger);

			lock (_syncRoot)
			{
				Log.StoppingWorker(_logger);

				if (_synchronizationThread == null)
				{
					Log.WorkerAlreadyStopped(_logger);
					return;
				}

				// Makes CanRun return false. Run only sees this at its next loop check, which can
				// be up to about a second away while WaitForExit(1000) is blocking.
				_cancellationToken!.Cancel();

				if (!_synchronizationThread.Join(TimeSpan.FromSeconds(15)))
				{
					Log.WorkerDidntStop(_logger);
					// Interrupt takes effect only once the thread blocks in a wait, sleep or join,
					// where it raises ThreadInterruptedException.
					_synchronizationThread.Interrupt();
				}

				// Cleared even when the thread did not finish, so a later Start creates a new
				// thread instead of reporting one already running.
				_synchronizationThread = null;
			}

			Log.WorkerStopped(_logger);
		}

		private void Run()
		{
			// Falls back to 0 when parent:pid is absent.
			var pid = _configuration.GetValue("parent:pid", 0);
			Log.StartProcessMonitoring(_logger, pid);

			while (CanRun())
			{
				try
				{
					// Looked up again on every pass. GetProcessById throws ArgumentException when
					// no process with that id is running, and the catch below treats that as an
					// exit.
					var process = Process.GetProcessById(pid);

					// Blocks for up to one second. True means the process has exited; false just
					// starts another pass.
					if (process.WaitForExit(1000))
					{
						Log.ProcessExited(_logger, pid);
						// Requesting a stop does not end this loop. It keeps running until Stop
						// cancels the token, so the request can be repeated on later passes.
						_hostApplicationLifetime.StopApplication();
					}
				}
				catch (Exception e)
				{
					// Matched on message text. An exception whose message contains "not running"
					// is logged as a normal exit, and any other one as a monitoring error; both
					// lead to a stop request.
					if (e.Message.Contains("not running"))
					{
						Log.ProcessExited(_logger, pid);
					}
					else
					{
						Log.ProcessMonitoringError(_logger, e);
					}

					_hostApplicationLifetime.StopApplication();
				}
			}
		}

		private bool CanRun()
		{
			// WaitAny returns the index of the signaled handle, or WaitTimeout when neither is
			// signaled within 100 microseconds. Traced: the first call returns 0 (first-run
			// signal), giving true; later calls usually time out, also giving true; after Cancel
			// the token handle at index 1 is signaled, giving false. If both handles are signaled,
			// the lower index 0 is returned.
			var waitingResult = WaitHandle.WaitAny([_firstRun, _cancellationToken!.Token.WaitHandle], TimeSpan.FromMicroseconds(100));
			return waitingResult == 0
				|| waitingResult == WaitHandle.WaitTimeout;
		}

		/// <summary>
		/// Each message delegate is built once with LoggerMessage.Define and then reused. Every
		/// event uses id 0, so events differ only by name and text.
		/// </summary>
		private static class Log
		{
			public static void WorkerStartCommandReceived(ILogger logger)
			{
				_workerStartCommandReceivedMessage(logger, null);
			}

			private static readonly Action<ILogger, Exception?> _workerStartCommandReceivedMessage =
				LoggerMessage.Define(
					LogLevel.Trace,
					new EventId(0, nameof(WorkerStartCommandReceived)),
					"Received worker start command");
			public static void StartingWorker(ILogger logger)
			{
				_startingWorkerMessage(logger, null);
			}

			private static readonly Action<ILogger, Exception?> _startingWorkerMessage =
				LoggerMessage.Define(
					LogLevel.Trace,
					new EventId(0, nameof(StartingWorker)),
					"Starting worker");
			public static void WorkerAlreadyRunning(ILogger logger)
			{
				_workerAlreadyRunningMessage(logger, null);
			}

			private static readonly Action<ILogger, Exception?> _workerAlreadyRunningMessage =
				LoggerMessage.Define(
					LogLevel.Warning,
					new EventId(0, nameof(WorkerAlreadyRunning)),
					"Worker already running, stopping it first");
			public static void WorkerStarted(ILogger logger)
			{
				_workerStartedMessage(logger, null);
			}

			private static readonly Action<ILogger, Exception?> _workerStartedMessage =
				LoggerMessage.Define(
					LogLevel.Information,
					new EventId(0, nameof(WorkerStarted)),
					"Monitoring worker started");
			public static void WorkerStopCommandReceived(ILogger logger)
			{
				_workerStopCommandReceivedMessage(logger, null);
			}

			private static readonly Action<ILogger, Exception?> _workerStopCommandReceivedMessage =
				LoggerMessage.Define(
					LogLevel.Trace,
					new EventId(0, nameof(WorkerStopCommandReceived)),
					"Received worker stop command");
			public static void StoppingWorker(ILogger logger)
			{
				_stoppingWorkerMessage(logger, null);
			}

			private static readonly Action<ILogger, Exception?> _stoppingWorkerMessage =
				LoggerMessage.Define(
					LogLevel.Trace,
					new EventId(0, nameof(StoppingWorker)),
					"Stopping worker");
			public static void WorkerAlreadyStopped(ILogger logger)
			{
				_workerAlreadyStoppedMessage(logger, null);
			}

			private static readonly Action<ILogger, Exception?> _workerAlreadyStoppedMessage =
				LoggerMessage.Define(
					LogLevel.Warning,
					new EventId(0, nameof(WorkerAlreadyStopped)),
					"Worker already stopped");
			public static void WorkerDidntStop(ILogger logger)
			{
				_workerDidntStopMessage(logger, null);
			}

			private static readonly Action<ILogger, Exception?> _workerDidntStopMessage =
				LoggerMessage.Define(
					LogLevel.Warning,
					new EventId(0, nameof(WorkerDidntStop)),
					"Thread didn't gracefully exit, aborting");
			public static void WorkerStopped(ILogger logger)
			{
				_workerStoppedMessage(logger, null);
			}

			private static readonly Action<ILogger, Exception?> _workerStoppedMessage =
				LoggerMessage.Define(
					LogLevel.Information,
					new EventId(0, nameof(WorkerStopped)),
					"Monitoring worker stopped");
			public static void StartProcessMonitoring(ILogger logger, int pid)
			{
				_startProcessMonitoringMessage(logger, pid, null);
			}

			private static readonly Action<ILogger, int, Exception?> _startProcessMonitoringMessage =
				LoggerMessage.Define<int>(
					LogLevel.Debug,
					new EventId(0, nameof(StartProcessMonitoring)),
					"Starting monitoring of process {pid}");
			public static void ProcessExited(ILogger logger, int pid)
			{
				_processExitedMessage(logger, pid, null);
			}

			private static readonly Action<ILogger, int, Exception?> _processExitedMessage =
				LoggerMessage.Define<int>(
					LogLevel.Debug,
					new EventId(0, nameof(ProcessExited)),
					"Process {pid} exited, shutting down API");
			public static void ProcessMonitoringError(ILogger logger, Exception exception)
			{
				_processMonitoringErrorMessage(logger, exception);
			}

			private static readonly Action<ILogger, Exception?> _processMonitoringErrorMessage =
				LoggerMessage.Define(
					LogLevel.Error,
					new EventId(0, nameof(ProcessMonitoringError)),
					"Process monitoring error, shutting down API");
		}
	}
}
