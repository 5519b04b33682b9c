/*
 * Gathers diagnostic files into a package and passes the package to a compressor. Build discovers
 * workspaces under a root path and creates a package in that root's "logs-collector" subfolder.
 * For each workspace it adds the log files. When no profile path is given, it also adds each
 * user's database files and search indexes from that workspace. When a profile path is given,
 * databases and search indexes come only from that profile, filed under its folder name. Database
 * and per-workspace failures are logged and then skipped. The nested Log class wraps predefined
 * LoggerMessage delegates so the discovered names can be traced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace TaskManager.LogsCollector;

internal class LogsPackageBuilder : IBuildLogsPackage
{
    private readonly WorkspacesDiscoveryService _workspacesDiscovery;
    private readonly Collectors.LogsCollector _logsCollector;
    private readonly DatabaseCollector _databaseCollector;

    private readonly SearchIndexesCollector _searchIndexesCollector;

    private readonly ICompressLogsPackage _logsPackageCompressor;

    /// <summary>
    /// Kept so the package created in Build can get its own loggers.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger _logger;

    public LogsPackageBuilder(
        WorkspacesDiscoveryService workspacesDiscovery,
        Collectors.LogsCollector logsCollector,
        DatabaseCollector databaseCollector,
        SearchIndexesCollector searchIndexesCollector,
        ICompressLogsPackage logsPackageCompressor,
        ILoggerFactory loggerFactory)
    {
        _workspacesDiscovery = workspacesDiscovery;
        _logsCollector = logsCollector;
        _databaseCollector = databaseCollector;
        _searchIndexesCollector = searchIndexesCollector;
        _logsPackageCompressor = logsPackageCompressor;

        _loggerFactory = loggerFactory;
        // Every message from this builder is written under the "Logs.Packager" category.
        _logger = loggerFactory.CreateLogger("Logs.Packager");
    }

    public ILogsPackage Build(string rootPath, string packageName, string userProfileBasePath = null)
    {
        var workspaces = _workspacesDiscovery.Discover(rootPath);

        // The names are joined only when Debug logging is enabled.
        Log.DiscoveredWorkspaces(_logger, workspaces);

        // Path.Join adds a separator between the parts, so a root of "/data" gives
        // "/data/logs-collector".
        var logPackage = new FileSystemLogsPackage(Path.Join(rootPath, "logs-collector"), packageName, _loggerFactory);

        foreach (var workspace in workspaces)
        {
            // Any exception in this block, including one from search-index collection, is logged
            // as a log-collection failure and the loop moves on to the next workspace. Files added
            // earlier for that workspace are not removed here.
            try
            {
                Log.CollectingLogsFrom(_logger, workspace);
                var collectedLogs = _logsCollector.CollectFromWorkspace(workspace);
                Log.CollectedLogs(_logger, collectedLogs);
                foreach (var logFile in collectedLogs)
                {
                    // Log files are grouped in the package by workspace name.
                    logPackage.AddLogFile(workspace.Name, logFile);
                }

                // Per-workspace databases are collected only when no profile is given. With a
                // profile, databases come from that profile after the loop instead.
                if (userProfileBasePath == null)
                {
                    // This inner handler lets a database failure be logged on its own, so
                    // search-index collection for the workspace still runs.
                    try
                    {
                        Log.CollectingDbsFromWorkspace(_logger, workspace);
                        var collectedDbFiles = _databaseCollector.CollectFromWorkspace(workspace);
                        Log.CollectedDbsFromWorkspace(_logger, collectedDbFiles);
                        // The result maps a user id to that user's files. Each file is added under
                        // both the workspace and the user id.
                        foreach (var userId in collectedDbFiles.Keys)
                        {
                            foreach (var dbFile in collectedDbFiles[userId])
                            {
                                logPackage.AddDbFile(workspace.Name, userId, dbFile);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.CollectingDbsFromWorkspaceFailed(_logger, workspace, ex);
                    }

                    {
                        // This block has no handler of its own, so an exception here is caught by
                        // the outer per-workspace catch.
                        var collectedSearchIndexFiles = _searchIndexesCollector.CollectFromWorkspace(workspace);
                        foreach (var userId in collectedSearchIndexFiles.Keys)
                        {
                            // The whole set of index files for a user is passed in one call.
                            logPackage.AddSearchIndexes(workspace.Name, userId, collectedSearchIndexFiles[userId]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.CollectingLogFailed(_logger, workspace, ex);
            }
        }

        if (userProfileBasePath != null)
        {
            // The last path segment becomes the user id, so "/profiles/u42" gives "u42". With a
            // trailing separator, as in "/profiles/u42/", Path.GetFileName returns an empty
            // string.
            var userId = Path.GetFileName(userProfileBasePath);
            try
            {
                Log.CollectingDbForProfile(_logger, userId);
                var collectedDbFiles = _databaseCollector.CollectFromUserProfile(userProfileBasePath);
                Log.CollectedDbForProfile(_logger, collectedDbFiles, userId);
                foreach (var dbFile in collectedDbFiles)
                {
                    // This overload takes no workspace name, so profile databases are filed only
                    // under the user id.
                    logPackage.AddDbFile(userId, dbFile);
                }
            }
            catch (Exception ex)
            {
                Log.CollectingDbForProfileFailed(_logger, userId, ex);
            }

            {
                // Unlike the database step above, this call has no handler, so an exception here
                // leaves Build before compression.
                var collectedSearchIndexFiles = _searchIndexesCollector.CollectFromUserProfile(userProfileBasePath);
                logPackage.AddSearchIndexes(userId, collectedSearchIndexFiles);
            }
        }
        else
        {
            Log.CurrentProfileNotSpecified(_logger);
        }

        // The compressor's result is returned, not the uncompressed package.
        return _logsPackageCompressor.Compress(logPackage);
    }

    /// <summary>
    /// The message templates are parsed once into static delegates. Every event uses id 0, and each
    /// event is named after its wrapper method.
    /// </summary>
    private static class Log
    {
        private static readonly Action<ILogger, string, Exception> _discoveredWorkspacesMessage =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, nameof(DiscoveredWorkspaces)), "Found workspaces: {workspacesNames}");

        private static readonly Action<ILogger, string, Exception> _collectingLogsMessage =
            LoggerMessage.Define<string>(
                LogLevel.Trace,
                new EventId(0, nameof(CollectingLogsFrom)),
                "Collecting logs from namespaces {workspaceName}");

        private static readonly Action<ILogger, string, Exception> _logsCollectedMessage =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, nameof(CollectedLogs)), "Collected log files: {logsNames}");

        private static readonly Action<ILogger, string, Exception> _logsCollectionFailedMessage =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, nameof(CollectingLogFailed)), "Collecting logs for workspace {workspaceName} failed");

        private static readonly Action<ILogger, string, Exception> _collectingDbsFromWorkspaceMessage =
            LoggerMessage.Define<string>(
                LogLevel.Trace,
                new EventId(0, nameof(CollectingDbsFromWorkspace)),
                "Collecting dbs from namespaces {workspaceName}");

        private static readonly Action<ILogger, string, Exception> _dbsFromWorkspaceCollectedMessage =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, nameof(CollectedDbsFromWorkspace)), "Collected db files: {logsNames}");

        private static readonly Action<ILogger, string, Exception> _dbsFromWorkspaceCollectionFailedMessage =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, nameof(CollectingDbsFromWorkspaceFailed)), "Collecting dbs for workspace {workspaceName} failed");

        private static readonly Action<ILogger, string, Exception> _collectingDbForProfileMessage =
            LoggerMessage.Define<string>(
                LogLevel.Trace,
                new EventId(0, nameof(CollectingDbForProfile)),
                "Collecting db for userId {userId}");

        /// <summary>
        /// The placeholder order (dbNames, then userId) matches the argument order used in
        /// CollectedDbForProfile.
        /// </summary>
        private static readonly Action<ILogger, string, string, Exception> _dbForProfileCollectedMessage =
            LoggerMessage.Define<string, string>(LogLevel.Debug, new EventId(0, nameof(CollectedDbForProfile)), "Collected db files: {dbNames} for userId {userId}");

        private static readonly Action<ILogger, string, Exception> _dbForProfileCollectionFailedMessage =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, nameof(CollectingDbForProfileFailed)), "Collecting db for userId {userId} failed");

        private static readonly Action<ILogger, Exception> _currentProfileNotSpecifiedMessage =
            LoggerMessage.Define(
                LogLevel.Debug,
                new EventId(0, nameof(CurrentProfileNotSpecified)),
                "Current user profile not specified. Collected all profiles databases");

        /// <summary>
        /// The IsEnabled check avoids building the joined string when Debug is off. For example,
        /// workspaces "a" and "b" produce "a, b".
        /// </summary>
        public static void DiscoveredWorkspaces(ILogger logger, IEnumerable<Workspace> workspaces)
        {
            if (logger.IsEnabled(LogLevel.Debug))
            {
                _discoveredWorkspacesMessage(logger, string.Join(", ", workspaces.Select(x => x.Name)), null);
            }
        }

        public static void CollectingLogsFrom(ILogger logger, Workspace workspace)
        {
            // No guard is needed here because only an existing string is passed, and the delegate
            // checks the level itself.
            _collectingLogsMessage(logger, workspace.Name, null);
        }

        public static void CollectedLogs(ILogger logger, IEnumerable<FileInfo> logFiles)
        {
            if (logger.IsEnabled(LogLevel.Debug))
            {
                _logsCollectedMessage(logger, string.Join(", ", logFiles.Select(x => x.Name)), null);
            }
        }

        public static void CollectingLogFailed(ILogger logger, Workspace workspace, Exception exception)
        {
            _logsCollectionFailedMessage(logger, workspace.Name, exception);
        }

        public static void CollectingDbsFromWorkspace(ILogger logger, Workspace workspace)
        {
            _collectingDbsFromWorkspaceMessage(logger, workspace.Name, null);
        }

        public static void CollectedDbsFromWorkspace(ILogger logger, IDictionary<string, IEnumerable<FileInfo>> dbFiles)
        {
            if (logger.IsEnabled(LogLevel.Debug))
            {
                // The per-user lists are flattened into one list in dictionary enumeration order.
                // For example, {u1:[a.db], u2:[b.db]} gives "a.db, b.db".
                _dbsFromWorkspaceCollectedMessage(logger, string.Join(", ", dbFiles.SelectMany(x => x.Value).Select(x => x.Name)), null);
            }
        }

        public static void CollectingDbsFromWorkspaceFailed(ILogger logger, Workspace workspace, Exception exception)
        {
            _dbsFromWorkspaceCollectionFailedMessage(logger, workspace.Name, exception);
        }

        public static void CollectingDbForProfile(ILogger logger, string userId)
        {
            _collectingDbForProfileMessage(logger, userId, null);
        }

        public static void CollectedDbForProfile(ILogger logger, IEnumerable<FileInfo> logFiles, string userId)
        {
            if (logger.IsEnabled(LogLevel.Debug))
            {
                _dbForProfileCollectedMessage(logger, string.Join(", ", logFiles.Select(x => x.Name)), userId, null);
            }
        }

        public static void CollectingDbForProfileFailed(ILogger logger, string userId, Exception exception)
        {
            _dbForProfileCollectionFailedMessage(logger, userId, exception);
        }

        public static void CurrentProfileNotSpecified(ILogger logger)
        {
            // This overload takes no template arguments, only the logger and a null exception.
            _currentProfileNotSpecifiedMessage(logger, null);
        }
    }
}
