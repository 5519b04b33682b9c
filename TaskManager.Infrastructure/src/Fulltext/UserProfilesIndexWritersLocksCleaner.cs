/*
 * Clears leftover fulltext index writer locks for each user profile, handling profiles in
 * parallel. Each profile gets its own user lifetime scope tagged "clear-index-writers-locks". The
 * issues lock cleaner and then the contacts lock cleaner are resolved from that scope, and the
 * scope is disposed when the profile's work ends. ClearLocks returns once every profile has been
 * handled, and failures are only logged as warnings.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Infrastructure.Fulltext.Indexation;
using TaskManager.Infrastructure.DI;
using TaskManager.ReadModel.Contacts;
using TaskManager.ReadModel.Issues.Views;
using Parallel = System.Threading.Tasks.Parallel;

namespace TaskManager.Infrastructure.Fulltext
{
    /// <summary>
    /// For every user with a persisted profile, resolve the issues and contacts
    /// fulltext index writers lock cleaners in a user lifetime scope and clear their locks.
    /// Errors are caught per user / per index type so a single failure does not
    /// stop the others.
    /// </summary>
    public class UserProfilesIndexWritersLocksCleaner : IClearUserProfilesIndexWritersLock
    {
        private readonly ILifetimeScope _scope;
        private readonly IUserProfilesService _profiles;
        private readonly ILogger _logger;

        public UserProfilesIndexWritersLocksCleaner(
            ILifetimeScope scope,
            IUserProfilesService profiles,
            ILoggerFactory loggerFactory)
        {
            _scope = scope;
            _profiles = profiles;
            _logger = loggerFactory.CreateLogger("Startup.IndexWritersLocksCleaner");
        }

        /// <summary>
        /// Parallel.ForEach blocks until every profile is done, so all locks have been attempted
        /// when this returns; the order across profiles is not fixed.
        /// </summary>
        public void ClearLocks()
        {
            Parallel.ForEach(_profiles.GetAll(), profile =>
            {
                try
                {
                    // Disposed at the end of this profile's lambda, releasing what was resolved
                    // from it.
                    using var userScope = _scope.BeginUserLifetimeScope(
                        "clear-index-writers-locks", profile);

                    _logger.LogTrace(
                        "Clearing issues index writers lock for user {UserId}",
                        profile.UserId);
                    // Has its own try block so a failure for issues does not skip the contacts
                    // lock below.
                    try
                    {
                        var issuesIndexWritersLock = userScope.Resolve<IClearIndexWritersLocks<IssueDetailsView>>();
                        issuesIndexWritersLock.ClearLock();
                        _logger.LogDebug(
                            "Issues index writers lock cleared for user {UserId}",
                            profile.UserId);
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning(
                            e,
                            "Failed to clear issues index writers lock for user {UserId}",
                            profile.UserId);
                    }

                    _logger.LogTrace(
                        "Clearing contacts index writers lock for user {UserId}",
                        profile.UserId);
                    try
                    {
                        var contactsIndexWritersLock = userScope.Resolve<IClearIndexWritersLocks<IContact>>();
                        contactsIndexWritersLock.ClearLock();
                        _logger.LogDebug(
                            "Contacts index writers lock cleared for user {UserId}",
                            profile.UserId);
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning(
                            e,
                            "Failed to clear contacts index writers lock for user {UserId}",
                            profile.UserId);
                    }
                }
                catch (Exception e)
                {
                    // Catches failures outside the two inner blocks, such as creating or disposing
                    // the user scope, so one profile never stops the loop or reaches the caller.
                    _logger.LogWarning(
                        e,
                        "Failed to clear index writers lock for user {UserId}",
                        profile.UserId);
                }
            });
        }
    }
}
