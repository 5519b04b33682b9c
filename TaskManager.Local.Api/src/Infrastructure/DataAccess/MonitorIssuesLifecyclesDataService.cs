/*
 * Gives the issue lifecycle monitor per-user database access: each call opens a child Autofac
 * lifetime scope set up with the current user profile, resolves IDbConnection from it, runs a
 * query object from the injected builder on that connection, and disposes the connection and scope
 * before returning. GetIssues skips all of this and returns an empty dictionary when no profile is
 * current.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using TaskManager.Application;
using TaskManager.Domain.Issues;
using TaskManager.Infrastructure.Issues;
using TaskManager.Infrastructure.Issues.Lifecycle;
using TaskManager.Infrastructure.DI;

namespace TaskManager.Local.Api.Infrastructure.DataAccess
{
    public class MonitorIssuesLifecyclesDataService : IMonitorIssuesLifecyclesDataService
    {
        private readonly ILifetimeScope _parentScope;
        private readonly IUserProfilesService _profilesService;
        private readonly IIssuesLifecycleMonitorQueryBuilder _queryBuilder;

        /// <summary>
        /// Static and capture-free, so all instances share it; the scope and the profiles service
        /// come in as arguments.
        /// </summary>
        private static readonly Func<ILifetimeScope, IUserProfilesService, ScopedDbConnection> CreateDbConnection = (parentScope, profilesService) =>
        {
            // The child scope is set up with the profile current at this moment, so the resolved
            // connection belongs to that user.
            var connectionScope = parentScope.BeginLifetimeScope(
                "ping:issues-lifecycles-monitor-data",
                scopedBuilder => scopedBuilder.SetupUserScopeServices(profilesService.GetCurrentUserProfile()));

            var connection = connectionScope.Resolve<IDbConnection>();

            // Bundling scope and connection lets one using statement release both.
            return new ScopedDbConnection(connectionScope, connection);
        };

        public MonitorIssuesLifecyclesDataService(
            ILifetimeScope parentScope,
            IUserProfilesService profilesService,
            IIssuesLifecycleMonitorQueryBuilder queryBuilder
        )
        {
            _parentScope = parentScope;
            _profilesService = profilesService;
            _queryBuilder = queryBuilder;
        }

        public IDictionary<string, IEnumerable<IssueWithLifecycleLastCheckDate>> GetIssues(DateTime checkDate)
        {
            // Checked before any scope is opened; the profile is read again inside
            // CreateDbConnection.
            if (_profilesService.GetCurrentUserProfile() is null)
                return ImmutableDictionary<string, IEnumerable<IssueWithLifecycleLastCheckDate>>.Empty;

            using var scopedDbConnection = CreateDbConnection(_parentScope, _profilesService);

            IIssuesLifecycleMonitorGetIssuesQuery query = _queryBuilder.BuildGetIssuesQuery(checkDate);

            return query.Execute(scopedDbConnection.Value);
        }

        public void UpdateCheckDateForIssue(
            string ownerUserId,
            string issueId,
            DateTime checkDate
        )
        {
            using var scopedDbConnection = CreateDbConnection(_parentScope, _profilesService);

            // The owner comes from the caller, not from the current profile that set up the
            // connection.
            IIssuesLifecycleMonitorLastCheckUpdateQuery query = _queryBuilder.BuildLastCheckUpdateQuery(ownerUserId, issueId, checkDate);

            query.Execute(scopedDbConnection.Value);
        }

        private class ScopedDbConnection : IDisposable
        {
            private readonly ILifetimeScope _scope;
            public IDbConnection Value { get; }

            public ScopedDbConnection(ILifetimeScope scope, IDbConnection dbConnection)
            {
                Value = dbConnection;
                _scope = scope;
            }

            public void Dispose()
            {
                // The connection is disposed before the scope that produced it; a null connection
                // is skipped.
                Value?.Dispose();
                _scope.Dispose();
            }
        }
    }
}
