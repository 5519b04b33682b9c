/*
 * Builds a log package as a folder tree under a packages directory. Log files go under a workspace
 * folder, while database files and search index copies go under a user folder that may sit inside
 * a workspace folder. Each Add method creates the folders it needs and copies the source; it logs
 * any failure and then swallows it, so one bad file does not stop the rest of the collection.
 * Database and index copies make up to ten attempts with five-second pauses before giving up. Name
 * and FullName expose the package folder, which ZipPackageCompressor later reads through FullName.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace TaskManager.LogsCollector
{
    internal class FileSystemLogsPackage : ILogsPackage
    {
        /// <summary>
        /// Precompiled Debug-level messages. Failure messages carry the caught exception so its
        /// details reach the log, while retry messages only report the wait in seconds.
        /// </summary>
        private static class Log
        {
            private static readonly Action<ILogger, string?, Exception?> _collectingLogFailedMessage =
                LoggerMessage.Define<string?>(
                    LogLevel.Debug,
                    eventId: new EventId(0, nameof(CollectingLogFailed)),
                    "Collecting log failed: {logName}");

            private static readonly Action<ILogger, string?, Exception?> _logCollectedMessage =
                LoggerMessage.Define<string?>(
                    LogLevel.Debug,
                    eventId: new EventId(0, nameof(LogCollected)),
                    "Log: {logName} collected");

            public static void CollectingLogFailed(ILogger logger, FileInfo logFile, Exception exception)
            {
                _collectingLogFailedMessage(logger, logFile.Name, exception);
            }

            public static void LogCollected(ILogger logger, FileInfo logFile)
            {
                _logCollectedMessage(logger, logFile.Name, null);
            }

            private static readonly Action<ILogger, string, string, Exception?> _collectingDbFailedMessage =
                LoggerMessage.Define<string, string>(
                    LogLevel.Debug,
                    eventId: new EventId(0, nameof(CollectingDbFailed)),
                    "Collecting db '{dbName}' failed for userId: {userId}");

            private static readonly Action<ILogger, string, string, int, Exception?> _collectingDbFailedRetryMessage =
                LoggerMessage.Define<string, string, int>(
                    LogLevel.Debug,
                    eventId: new EventId(0, nameof(CollectingDbFailedRetry)),
                    "Collecting db '{dbName}' failed for userId: {userId}. Retry after {retryWaitTime} seconds");

            private static readonly Action<ILogger, string, string, Exception?> _dbCollectedMessage =
                LoggerMessage.Define<string, string>(
                    LogLevel.Debug,
                    eventId: new EventId(0, nameof(DbCollected)),
                    "DB: {dbName} collected for userId {userId}");

            public static void CollectingDbFailed(ILogger logger, string userId, FileInfo dbFile, Exception exception)
            {
                _collectingDbFailedMessage(logger, dbFile.Name, userId, exception);
            }
            
            public static void CollectingDbFailedRetry(ILogger logger, string userId, FileInfo dbFile, int waitSeconds)
            {
                _collectingDbFailedRetryMessage(logger, dbFile.Name, userId, waitSeconds, null);
            }

            public static void DbCollected(ILogger logger, string userId, FileInfo dbFile)
            {
                _dbCollectedMessage(logger, dbFile.Name, userId, null);
            }

            private static readonly Action<ILogger, string, string, Exception?> _collectingSearchIndexesFailedMessage =
                LoggerMessage.Define<string, string>(
                    LogLevel.Debug,
                    eventId: new EventId(0, nameof(CollectingSearchIndexesFailed)),
                    "Collecting search indexes from '{indexesPath}' failed for userId: {userId}");

            private static readonly Action<ILogger, string, string, int, Exception?> _collectingSearchIndexesFailedRetryMessage =
                LoggerMessage.Define<string, string, int>(
                    LogLevel.Debug,
                    eventId: new EventId(0, nameof(CollectingSearchIndexesFailedRetry)),
                    "Collecting search indexes from '{indexesPath}' failed for userId: {userId}. Retry after {retryWaitTime} seconds");

            private static readonly Action<ILogger, string, string, Exception?> _searchIndexesCollectedMessage =
                LoggerMessage.Define<string, string>(
                    LogLevel.Debug,
                    eventId: new EventId(0, nameof(SearchIndexesCollected)),
                    "Search indexes from '{indexesPath}' collected for userId {userId}");

            public static void CollectingSearchIndexesFailed(ILogger logger, string userId, string indexesPath, Exception exception)
            {
                _collectingSearchIndexesFailedMessage(logger, indexesPath, userId, exception);
            }
            
            public static void CollectingSearchIndexesFailedRetry(ILogger logger, string userId, string indexesPath, int waitSeconds)
            {
                _collectingSearchIndexesFailedRetryMessage(logger, indexesPath, userId, waitSeconds, null);
            }

            public static void SearchIndexesCollected(ILogger logger, string userId, string indexesPath)
            {
                _searchIndexesCollectedMessage(logger, indexesPath, userId, null);
            }
        }

        /// <summary>
        /// The packages path joined with the package name; every added file lands somewhere below
        /// this folder.
        /// </summary>
        private readonly string _packageRootPath;

        private readonly ILogger _logger;

        /// <summary>
        /// Only the parent packages folder is created here. The package folder itself appears when
        /// the first Add call creates a subfolder, because CreateDirectory also creates missing
        /// parents. Example: packagesPath /data/packages and packageName abc give FullName
        /// /data/packages/abc.
        /// </summary>
        public FileSystemLogsPackage(
            string packagesPath,
            string packageName,
            ILoggerFactory loggerFactory)
        {
            _packageRootPath = Path.Join(packagesPath, packageName);

            if (!Directory.Exists(packagesPath))
            {
                Directory.CreateDirectory(packagesPath);
            }

            Name = packageName;
            FullName = _packageRootPath;

            _logger = loggerFactory.CreateLogger("Logs.FileSystemLogsPackage");
        }

        public void AddLogFile(string workspaceName, System.IO.FileInfo logFile)
        {
            try
            {
                var logFilePath = Path.Join(_packageRootPath, workspaceName);

                if (!Directory.Exists(logFilePath))
                {
                    Directory.CreateDirectory(logFilePath);
                }

                var path = Path.Join(logFilePath, logFile.Name);
                
                logFile.CopyTo(path);

                Log.LogCollected(_logger, logFile);
            }
            catch (Exception ex)
            {
                Log.CollectingLogFailed(_logger, logFile, ex);
            }
        }

        /// <summary>
        /// Places the database directly under the package root, in a folder named after the user,
        /// with no workspace level.
        /// </summary>
        public void AddDbFile(string userId, FileInfo dbFile)
        {
            AddDbFile(null, userId, dbFile);
        }

        /// <summary>
        /// The target is &lt;package&gt;/&lt;workspace&gt;/&lt;userId&gt;/&lt;db file name&gt;, or
        /// &lt;package&gt;/&lt;userId&gt;/&lt;db file name&gt; when workspaceName is null.
        /// </summary>
        public void AddDbFile(string? workspaceName, string userId, FileInfo dbFile)
        {
            try
            {
                var userPath = workspaceName == null
                    ? Path.Join(_packageRootPath, userId)
                    : Path.Join(_packageRootPath, workspaceName, userId);

                if (!Directory.Exists(userPath))
                {
                    Directory.CreateDirectory(userPath);
                }

                var path = Path.Join(userPath, dbFile.Name);

                // Allows up to ten copy attempts with nine pauses of five seconds, so a copy that
                // keeps failing blocks for about 45 seconds before it is reported.
                var copyRetryCount = 10;
                var copyRetryDelay = TimeSpan.FromSeconds(5);

                for (var retryCount = copyRetryCount; retryCount > 0; retryCount--)
                {
                    try
                    {
                        // This copy does not overwrite, so a database file already at the target
                        // makes every attempt fail, and the call waits through all the retries
                        // before logging the failure.
                        dbFile.CopyTo(path);

                        Log.DbCollected(_logger, userId, dbFile);
                        // Leaves the loop after the first successful copy, so no further attempts
                        // run.
                        break;
                    }
                    catch (Exception)
                    {
                        // The counter runs down from 10. On the attempt where it equals 1, the
                        // error is rethrown to the outer catch, which logs it as the final
                        // failure. Earlier attempts log a retry and sleep on the calling thread.
                        if (retryCount == 1)
                        {
                            throw;
                        }

                        Log.CollectingDbFailedRetry(_logger, userId, dbFile, (int)copyRetryDelay.TotalSeconds);

                        Thread.Sleep(copyRetryDelay);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.CollectingDbFailed(_logger, userId, dbFile, ex);
            }
        }

        /// <summary>
        /// Places the index copy directly under the package root, in a folder named after the user,
        /// with no workspace level.
        /// </summary>
        public void AddSearchIndexes(string userId, string indexesPath)
        {
            AddSearchIndexes(null, userId, indexesPath);
        }

        /// <summary>
        /// Copies the whole index folder into a fulltext folder under the user folder, using the
        /// same path rule and retry scheme as AddDbFile.
        /// </summary>
        public void AddSearchIndexes(string? workspaceName, string userId, string indexesPath)
        {
            try
            {
                var userPath = workspaceName == null
                    ? Path.Join(_packageRootPath, userId)
                    : Path.Join(_packageRootPath, workspaceName, userId);

                if (!Directory.Exists(userPath))
                {
                    Directory.CreateDirectory(userPath);
                }

                var path = Path.Join(userPath, "fulltext");

                // Any fulltext folder left from an earlier call is removed first, so the copy
                // holds only files from this indexesPath.
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }

                Directory.CreateDirectory(path);

                var copyRetryCount = 10;
                var copyRetryDelay = TimeSpan.FromSeconds(5);

                for (var retryCount = copyRetryCount; retryCount > 0; retryCount--)
                {
                    try
                    {
                        // Files are copied with overwrite, so a retry after a partial copy can
                        // rewrite files the failed attempt already wrote. If indexesPath does not
                        // exist, every attempt throws and the call ends in the failure log.
                        CopyFilesRecursively(indexesPath, path);

                        Log.SearchIndexesCollected(_logger, userId, indexesPath);
                        
                        break;
                    }
                    catch (Exception)
                    {
                        if (retryCount == 1)
                        {
                            throw;
                        }

                        Log.CollectingSearchIndexesFailedRetry(_logger, userId, indexesPath, (int)copyRetryDelay.TotalSeconds);

                        Thread.Sleep(copyRetryDelay);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.CollectingSearchIndexesFailed(_logger, userId, indexesPath, ex);
            }
        }

        /// <summary>
        /// Recreates the source tree under targetPath. It first creates every subfolder at any
        /// depth, then copies every file, so each file's target folder exists before the copy.
        /// Target paths are made by replacing sourcePath inside each found path: for source
        /// /p/fulltext and target /pkg/u/fulltext, the file /p/fulltext/a/x.idx becomes
        /// /pkg/u/fulltext/a/x.idx.
        /// </summary>
        private static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            foreach (var dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
            }

            foreach (var filePath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                File.Copy(filePath, filePath.Replace(sourcePath, targetPath), true);
            }
        }

        /// <summary>
        /// The package folder name as given to the constructor.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The full path of the package folder, the same value as the package root.
        /// </summary>
        public string FullName { get; }
    }
}
