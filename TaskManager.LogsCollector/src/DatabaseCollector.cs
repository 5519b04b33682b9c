/*
 * Finds the local.db database files of user profiles, either in one profile folder or in every
 * folder under a workspace's profiles directory. Both entry points check that their root folder
 * exists and throw a dedicated exception if it does not. Each logs the start of the search, then
 * logs the names of the files it found before returning them. The nested Log class wraps
 * precompiled logger messages, so the collecting methods only pass the logger and their values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace TaskManager.LogsCollector
{
    internal class DatabaseCollector
    {
        public DatabaseCollector(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("DB.Collector");
        }

        /// <summary>
        /// Searches only the given folder itself, not its subfolders, so the result is empty when
        /// the profile has no local.db. The folder's name, not its full path, is logged as the user
        /// id.
        /// </summary>
        public IEnumerable<FileInfo> CollectFromUserProfile(string userProfileBasePath)
        {
            var profileDictionary = new DirectoryInfo(userProfileBasePath);

            if (!profileDictionary.Exists)
            {
                throw new InvalidProfile();
            }

            Log.CollectingFromUserProfile(_logger, profileDictionary.Name);
            var dbFiles = profileDictionary.GetFiles("local.db");
            Log.FoundFiles(_logger, dbFiles);

            return dbFiles;
        }
        
        /// <summary>
        /// Returns a map keyed by each profile folder's name. A profile without local.db maps to an
        /// empty array rather than being left out. If the workspace exists but has no profiles
        /// folder, GetDirectories throws DirectoryNotFoundException, which is not caught here.
        /// </summary>
        public IDictionary<string, IEnumerable<FileInfo>> CollectFromWorkspace(Workspace workspace)
        {
            if (!Directory.Exists(workspace.Path))
            {
                throw new InvalidWorkspace();
            }

            Log.CollectingFromWorkspace(_logger, workspace);
            
            var dbFilesByUserId = new Dictionary<string, IEnumerable<FileInfo>>();
            var profilesDictionary = new DirectoryInfo($"{Path.Combine(workspace.Path, "profiles")}");
            
            foreach (var profileDictionary in profilesDictionary.GetDirectories())
            {
                var dbFiles = profileDictionary.GetFiles("local.db");
                
                // Folder names are unique within one directory, so Add does not meet a duplicate
                // key.
                dbFilesByUserId.Add(profileDictionary.Name, dbFiles);
            }

            // Flattens all profiles' arrays so the log line counts files, not profiles: with two
            // profiles where only one has local.db, it logs a count of 1.
            Log.FoundFiles(_logger, dbFilesByUserId.SelectMany(x => x.Value));

            return dbFilesByUserId;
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

            private static readonly Action<ILogger, int, string, Exception?> _foundFilesMessage =
                LoggerMessage.Define<int, string>(
                    LogLevel.Trace,
                    eventId: new EventId(0, nameof(FoundFiles)),
                    "Found {foundFilesCount} db files: {dbFiles}");

            public static void CollectingFromUserProfile(ILogger logger, string userId)
            {
                _collectingFromProfileMessage(logger, userId, null);
            }

            public static void CollectingFromWorkspace(ILogger logger, Workspace workspace)
            {
                _collectingFromWorkspaceMessage(logger, workspace.Name, null);
            }

            public static void FoundFiles(ILogger logger, IEnumerable<FileInfo> dbFiles)
            {
                // The file names are selected and joined only when Debug logging is enabled.
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    var foundedFilesAsString = dbFiles.Select(x => x.Name).ToArray();
                    _foundFilesMessage(logger, foundedFilesAsString.Length, string.Join(", ", foundedFilesAsString), null);
                }
            }
        }

        private ILogger _logger;
    }
}
