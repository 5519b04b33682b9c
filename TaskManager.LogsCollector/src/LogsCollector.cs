/*
 * Lists the .log files in a workspace's logs folder. The workspace folder must exist, or
 * InvalidWorkspace is thrown; a workspace with no logs folder yields an empty array. The nested
 * Log class records the start of the search and the names found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace TaskManager.LogsCollector
{
    internal class LogsCollector
    {
        public LogsCollector(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("Logs.Collector");
        }

        public IEnumerable<FileInfo> CollectFromWorkspace(Workspace workspace)
        {
            var workspaceDirectory = new DirectoryInfo(workspace.Path);

            if (!workspaceDirectory.Exists)
            {
                throw new InvalidWorkspace();
            }

            Log.CollectingFromWorkspace(_logger, workspace);
            // The pattern includes the logs subfolder, so GetFiles looks in that folder relative
            // to the workspace rather than in the workspace root itself.
            var logsSearchString = "logs/*.log";
            // If the workspace has no logs folder an empty array is returned.
            var logFiles = Directory.Exists(Path.Combine(workspaceDirectory.FullName, "logs"))
                ? workspaceDirectory.GetFiles(logsSearchString)
                : Array.Empty<FileInfo>();
            Log.FoundFiles(_logger, logFiles);

            return logFiles;
        }

        private static class Log
        {
            private static readonly Action<ILogger, string, Exception?> _collectingFromWorkspaceMessage =
                LoggerMessage.Define<string>(
                    LogLevel.Trace,
                    eventId: new EventId(0, nameof(CollectingFromWorkspace)),
                    "Collecting logs from workspace: {workspace}");

            /// <summary>
            /// Its event name is the fixed text LogFilesFound rather than the method name the other
            /// messages use.
            /// </summary>
            private static readonly Action<ILogger, int, string, Exception?> _foundFilesMessage =
                LoggerMessage.Define<int, string>(
                    LogLevel.Trace,
                    eventId: new EventId(0, "LogFilesFound"),
                    "Found {foundFilesCount} log files: {logFiles}");

            public static void CollectingFromWorkspace(ILogger logger, Workspace workspace)
            {
                _collectingFromWorkspaceMessage(logger, workspace.Name, null);
            }

            public static void FoundFiles(ILogger logger, FileInfo[] logFiles)
            {
                // The file names are selected and joined only when Debug logging is enabled.
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    var foundedFilesAsString = logFiles.Select(x => x.Name).ToArray();
                    _foundFilesMessage(logger, foundedFilesAsString.Length, string.Join(", ", foundedFilesAsString), null);
                }
            }
        }

        private readonly ILogger _logger;
    }
}
