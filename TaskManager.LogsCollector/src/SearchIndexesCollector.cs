/*
 * Works out where each user's full-text search index folder is: the fulltext subfolder of a
 * profile folder. For a single profile it only builds the path. For a workspace it checks that the
 * workspace exists, walks every folder under its profiles directory and maps each folder name to
 * that path. Nothing checks that any fulltext folder exists, so a returned path may point at
 * nothing, and a missing folder only shows up when the copy step runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace TaskManager.LogsCollector
{
    internal class SearchIndexesCollector
    {
        public SearchIndexesCollector(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("SearchIndexesCollector.Collector");
        }

        /// <summary>
        /// A plain path join with no file-system access and no logging. Example: /home/u/profile
        /// gives /home/u/profile/fulltext.
        /// </summary>
        public string CollectFromUserProfile(string userProfileBasePath)
        {
            return Path.Combine(userProfileBasePath, "fulltext");
        }

        public IDictionary<string, string> CollectFromWorkspace(Workspace workspace)
        {
            if (!Directory.Exists(workspace.Path))
            {
                throw new InvalidWorkspace();
            }

            Log.CollectingFromWorkspace(_logger, workspace);
            
            var searchIndexesByUserId = new Dictionary<string, string>();
            // A workspace without a profiles folder makes GetDirectories throw
            // DirectoryNotFoundException, which reaches the caller.
            var profilesDictionary = new DirectoryInfo($"{Path.Combine(workspace.Path, "profiles")}");
            
            foreach (var profileDictionary in profilesDictionary.GetDirectories())
            {
                // The key is the profile folder name, unique within its folder, so Add does not
                // fail on duplicates.
                searchIndexesByUserId.Add(profileDictionary.Name, Path.Combine(profileDictionary.FullName, "fulltext"));
            }

            Log.FoundIndexes(_logger, searchIndexesByUserId.Select(x => x.Value));

            return searchIndexesByUserId;
        }

        private static class Log
        {
            private static readonly Action<ILogger, string, Exception?> _collectingFromProfileMessage =
                LoggerMessage.Define<string>(
                    LogLevel.Trace,
                    eventId: new EventId(0, nameof(CollectingFromUserProfile)),
                    "Collecting database from profile: {userId}");

            private static readonly Action<ILogger, string, Exception?> _collectingFromWorkspaceMessage =
                LoggerMessage.Define<string>(
                    LogLevel.Trace,
                    eventId: new EventId(0, nameof(CollectingFromWorkspace)),
                    "Collecting databases from workspace: {workspace}");

            private static readonly Action<ILogger, int, string, Exception?> _foundIndexesMessage =
                LoggerMessage.Define<int, string>(
                    LogLevel.Trace,
                    eventId: new EventId(0, nameof(FoundIndexes)),
                    "Found {foundIndexesCount} db files: {indexes}");

            public static void CollectingFromUserProfile(ILogger logger, string userId)
            {
                _collectingFromProfileMessage(logger, userId, null);
            }

            public static void CollectingFromWorkspace(ILogger logger, Workspace workspace)
            {
                _collectingFromWorkspaceMessage(logger, workspace.Name, null);
            }

            public static void FoundIndexes(ILogger logger, IEnumerable<string> searchIndexes)
            {
                // The count and the joined list are computed only when Debug logging is enabled.
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    _foundIndexesMessage(logger, searchIndexes.Count(), string.Join(", ", searchIndexes), null);
                }
            }
        }

        private ILogger _logger;
    }
}
