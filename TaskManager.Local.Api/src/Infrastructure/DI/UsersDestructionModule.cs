/*
 * Registers the parts that delete user profiles: a hosted service, a queue of destruction requests
 * kept in a SQLite table, and a destructor, all as singletons. The queue subclass supplies only
 * the SQL text for peeking, removing and adding requests, and its base class runs it. The
 * destructor tears a profile down in a fixed order. First the per-user fulltext indexers and
 * document directories are cleaned up inside a lifetime scope for that profile. Then come pooled
 * database connections, then the profile folder on disk, and last the profile record in the store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Fulltext.Common;
using TaskManager.Infrastructure.Fulltext.Indexation.Contacts;
using TaskManager.Infrastructure.Fulltext.Indexation.Issues;
using TaskManager.Infrastructure.Profiles.Disposal;
using TaskManager.Local.Api.Infrastructure.Users;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class UsersDestructionModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<UserProfilesDestructionHostedService>()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<LocalUserProfilesDestructionQueue>()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<LocalUserProfileDestructor>().AsImplementedInterfaces().SingleInstance();
    }

    private class LocalUserProfilesDestructionQueue : UserProfilesDestructionQueue
    {
        public LocalUserProfilesDestructionQueue(
            ICreateUsersDestructionDbConnection connectionFactory,
            IUserProfilesService userProfile
        ) : base(connectionFactory, userProfile) { }

        protected override string BuildPeekQueryText()
        {
            // Returns at most one row, the request with the smallest RequestId, without removing
            // it; an empty table yields no row.
            return "SELECT RequestId, UserId FROM profiles_destruction_requests ORDER BY [RequestId] ASC LIMIT 1;";
        }

        protected override string BuildDequeueCommandText()
        {
            return "DELETE FROM profiles_destruction_requests WHERE RequestId = @requestId;";
        }

        protected override string BuildEnqueueCommandText()
        {
            return "INSERT INTO profiles_destruction_requests (UserId) VALUES (@userId);";
        }
    }

    private class LocalUserProfileDestructor : IDestroyUserProfile
    {
        private readonly IUserProfilesStore _userProfilesStore;
        private readonly ILifetimeScope _parentScope;
        private readonly ILogger _logger;

        public LocalUserProfileDestructor(IUserProfilesStore userProfilesStore, ILifetimeScope parentScope, ILoggerFactory loggerFactory)
        {
            _userProfilesStore = userProfilesStore;
            _parentScope = parentScope;
            _logger = loggerFactory.CreateLogger("UserProfile.Destructor");
        }

        /// <summary>
        /// Each cleanup step inside the user scope catches its own exception and logs it at Debug
        /// level, so one failing indexer or directory does not stop the rest; exceptions from the
        /// steps after the scope reach the caller.
        /// </summary>
        public async Task Destroy(UserProfile profile)
        {
            using (var userScope = _parentScope.BeginUserLifetimeScope(profile))
            {
                // Немного грязно
                try
                {
                    userScope.Resolve<IDestroyIssueFulltextIndexer>().DestroyForUser(profile);
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Failed to destroy issues indexer for user {userId}", profile.UserId);
                }

                try
                {
                    userScope.Resolve<IDestroyContactsFulltextIndexer>().DestroyForUser(profile);
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Failed to destroy contacts indexer for user {userId}", profile.UserId);
                }

                // Every registered IReleaseDocumentDirectory is released in turn; a failure is
                // logged and the loop moves on to the next one.
                var documentStoragesReleases = userScope.Resolve<IEnumerable<IReleaseDocumentDirectory>>();

                foreach (var release in documentStoragesReleases)
                {
                    try
                    {
                        await release.Release();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogDebug(ex, "Failed to release document directory for user {userId}", profile.UserId);
                    }
                }
            }

            // Runs after the user scope is disposed, so services created in it are gone; clearing
            // the pools and forcing finalization closes SQLite file handles that would otherwise
            // keep files under BasePath open and make the recursive delete fail.
            DisposeLocalDbConnections();

            await Task.Run(() =>
            {
                Directory.Delete(profile.BasePath, true);
            });

            // The store record is removed last, so if deleting the folder throws, the profile
            // record stays in the store.
            await _userProfilesStore.DeleteAsync(profile.UserId);
        }

        private void DisposeLocalDbConnections()
        {
            SqliteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
