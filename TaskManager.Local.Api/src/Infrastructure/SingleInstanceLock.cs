/*
 * Lets only one API process run at a time by holding an exclusive handle on a lock file in the
 * user's application data folder. RequestLock keeps trying to open that file, once per second, for
 * up to 30 attempts. It gives up early with ParentProcessExited when a parent pid is configured
 * and that process is gone. The open stream stays in _lockFile until ReleaseLock closes it and
 * deletes the file, so ReleaseLock depends on an earlier successful RequestLock. Both outcomes are
 * reported through the nested Lock result type.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace TaskManager.Local.Api.Infrastructure;

internal class SingleInstanceLock
{
    private const string LockFileName = "api.lock";
    /// <summary>
    /// Built once in the constructor: the roaming ApplicationData folder, combined with the
    /// directory name from "application:app_data_directory_name", plus "api.lock".
    /// </summary>
    private readonly string _lockFilePath;
    /// <summary>
    /// Set only when RequestLock succeeds; as long as this stream is open with FileShare.None,
    /// other processes fail to open the file.
    /// </summary>
    private FileStream? _lockFile;
    private readonly IConfiguration _configuration;
    private readonly ILogger _logger;

    public SingleInstanceLock(IConfiguration configuration, ILoggerFactory loggerFactory)
    {
        _configuration = configuration;
        _logger = loggerFactory.CreateLogger("SingleInstanceLock");
        _lockFilePath = Path.Combine(GetBasePath(), LockFileName);
    }

    /// <summary>
    /// Trace: attempt 1 runs with tries=1, and each IOException raises tries and sleeps 1s. The
    /// attempt made with tries=30 that fails returns FileLocked, so there are at most 30 opens and
    /// 29 sleeps (about 29 seconds).
    /// </summary>
    public Lock RequestLock()
    {
        int maxTries = 30;
        int tries = 1;
        // Resolved once before the loop. If a pid is configured but no such process exists, this
        // is null and the first iteration fails with ParentProcessExited.
        Process? parentProcess = GetParentProcess();

        Lock result;
        
        while (true)
        {
            try
            {
                // The parent check runs only when "parent:pid" is nonzero; without it the loop
                // only waits on the file.
                if (IsParentProcessSet())
                {
                    if (parentProcess is null || parentProcess.HasExited)
                    {
                        _logger.LogDebug("Parent process exited while waiting for single instance lock");
                        result = Lock.Failed(Lock.Reason.ParentProcessExited);
                        break;
                    }
                }

                _logger.LogDebug($"Trying to get single instance lock ({tries}) in path: {_lockFilePath}");
                // FileShare.None makes this open throw IOException while another process holds the
                // file; only IOException is caught, so any other exception leaves the method.
                _lockFile = File.Open(_lockFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                _logger.LogDebug($"Single instance lock successfully obtained in path {_lockFilePath}");
                result = Lock.Success();
                break;
            }
            catch (IOException)
            {
                if (tries >= maxTries)
                {
                    _logger.LogDebug($"Single instance lock could not be obtained in path {_lockFilePath}");
                    result = Lock.Failed(Lock.Reason.FileLocked);
                    break;
                }

                tries++;
                Thread.Sleep(1000);
                // Within 30 attempts this fires once, right after tries becomes 20. The write is
                // wrapped so a failing console cannot end the loop.
                if (tries % 20 == 0)
                {
                    try { Console.WriteLine("Single instance lock heartbeat"); } catch {}
                }
            }
        }

        return result;
    }

    public void ReleaseLock()
    {
        _logger.LogTrace("Closing lock file");
        // The handle is closed before File.Delete so that this process no longer holds the file it
        // deletes.
        _lockFile!.Close();
        _logger.LogTrace("Disposing lock file");
        _lockFile.Dispose();
        _logger.LogTrace("Deleting lock file");
        File.Delete(_lockFilePath);
        _logger.LogTrace("Lock file deleted");
    }

    private string GetBasePath()
    {
        var applicationDataDirectoryName = _configuration.GetValue<string>("application:app_data_directory_name");
        var applicationDataPath =
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create);
        var path = Path.Combine(applicationDataPath, applicationDataDirectoryName);
        return path;
    }

    private int GetParentProcessId()
    {
        // A missing key yields 0, which IsParentProcessSet treats as having no parent.
        return _configuration.GetValue<int>("parent:pid", 0);
    }

    private bool IsParentProcessSet()
    {
        return GetParentProcessId() != 0;
    }

    private Process? GetParentProcess()
    {
        if (!IsParentProcessSet()) return null;

        try
        {
            var process = Process.GetProcessById(GetParentProcessId());
            return process;
        }
        catch (ArgumentException) // Process hasn't been started
        {
            return null;
        }
    }

    /// <summary>
    /// Result of RequestLock: FailReason is null on success and set on every failure.
    /// </summary>
    internal class Lock
    {
        public bool IsSuccessfullyAcquired { get; }
        public Reason? FailReason { get; }

        private Lock(bool isSuccessfullyAcquired, Reason? failReason = default)
        {
            IsSuccessfullyAcquired = isSuccessfullyAcquired;
            FailReason = failReason;
        }

        public static Lock Success()
        {
            return new Lock(true);
        }

        public static Lock Failed(Reason failReason)
        {
            return new Lock(false, failReason);
        }

        public enum Reason
        {
            FileLocked,
            ParentProcessExited,
        }
    }
}
