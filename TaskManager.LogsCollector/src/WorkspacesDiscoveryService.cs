/*
 * Finds workspace folders by checking the direct subfolders of a root path and keeping those whose
 * name is in a fixed set of known workspace names. A missing root is logged as a warning and gives
 * an empty result instead of an exception. The number found is logged at Debug level, or a warning
 * is logged when none match. The workspaces are returned in the order the directory listing
 * produced them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace TaskManager.LogsCollector
{
    internal class WorkspacesDiscoveryService
    {
        /// <summary>
        /// Uses the default string comparer, so matches are exact and case-sensitive: with
        /// subfolders local, Local and tmp, only local becomes a workspace.
        /// </summary>
        private static readonly HashSet<string> KnownWorkspaces = new()
        {
            "local",
            "ping.tm",
            "alpha.ping.tm",
            "Electron",
        };

        private readonly ILogger _logger;

        private static class Log
        {
            private static readonly Action<ILogger, Exception?> _rootDirectoryNotExistsMessage =
                LoggerMessage.Define(
                    LogLevel.Warning,
                    eventId: new EventId(0, nameof(RootDirectoryNotExists)),
                    "Root directory not exists");

            private static readonly Action<ILogger, string, Exception?> _lookingForWorkspacesMessage =
                LoggerMessage.Define<string>(
                    LogLevel.Trace,
                    eventId: new EventId(0, "LookingForWorkspaces"),
                    "Inspecting {rootFilePath} for ping workspace existence");

            private static readonly Action<ILogger, Exception?> _noWorkspacesFoundMessage =
                LoggerMessage.Define(
                    LogLevel.Warning,
                    eventId: new EventId(0, "NoWorkspacesFound"),
                    "Found no workspaces");

            private static readonly Action<ILogger, int, Exception?> _workspacesFoundMessage =
                LoggerMessage.Define<int>(
                    LogLevel.Debug,
                    eventId: new EventId(0, nameof(WorkspacesFound)),
                    "Found {workspacesCount} workspaces");

            public static void RootDirectoryNotExists(ILogger logger)
            {
                _rootDirectoryNotExistsMessage(logger, null);
            }

            public static void InspectingRootDirectory(ILogger logger, string rootPath)
            {
                _lookingForWorkspacesMessage(logger, rootPath, null);
            }

            /// <summary>
            /// Counts the sequence once and picks one of two messages: a warning for zero
            /// workspaces, a Debug count otherwise.
            /// </summary>
            public static void WorkspacesFound(ILogger logger, IEnumerable<Workspace> workspaces)
            {
                int workspacesCount = workspaces.Count();

                if (workspacesCount > 0)
                {
                    _workspacesFoundMessage(logger, workspacesCount, null);
                }
                else
                {
                    _noWorkspacesFoundMessage(logger, null);
                }
            }
        }

        public WorkspacesDiscoveryService(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("Logs.WorkspacesDiscovery");
        }
        
        /// <summary>
        /// Only the root's immediate subfolders are checked; nested folders are not searched. Each
        /// match keeps the folder name as Name and the absolute path as Path, which the collectors
        /// use to find logs and profiles.
        /// </summary>
        public IEnumerable<Workspace> Discover(string rootPath)
        {
            var rootDirectory = new DirectoryInfo(rootPath);

            if (!rootDirectory.Exists)
            {
                Log.RootDirectoryNotExists(_logger);
                
                // An empty sequence lets callers iterate the result without a null check or
                // exception handling.
                return Enumerable.Empty<Workspace>();
            }

            var workspaces = new LinkedList<Workspace>();

            Log.InspectingRootDirectory(_logger, rootPath);

            foreach (var candidate in rootDirectory.GetDirectories())
            {
                if (IsPingWorkspace(candidate))
                {
                    workspaces.AddLast(new Workspace()
                    {
                        Name = candidate.Name,
                        Path = candidate.FullName
                    });
                }
            }

            Log.WorkspacesFound(_logger, workspaces);

            return workspaces;
        }

        private bool IsPingWorkspace(DirectoryInfo workspaceCandidate)
        {
            return KnownWorkspaces.Contains(workspaceCandidate.Name);
        }
    }
}
