/*
 * Dispatches an AssignUnplannedIssueToToday command for each non-deleted issue that has an
 * "Unplanned" list assignation, owned by the profile's user. Migrate opens a user scope and joins
 * issue details with list assignations from the materialized views. It collects the distinct
 * matching issue ids and builds one command per id. It sends the whole list through the
 * background-operation dispatcher and waits for the task.
 */
using System.Linq;
using Autofac;
using TaskManager.Application;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Client.Api.Infrastructure;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Infrastructure.DI;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Client.Api.Migration.Steps
{
    public class _00080_RemoveUnplannedList : IMigrationStep
    {
        private readonly ILifetimeScope _rootScope;
        private readonly UserProfile _userProfile;
        public _00080_RemoveUnplannedList(ILifetimeScope rootScope, UserProfile userProfile)
        {
            _rootScope = rootScope;
            _userProfile = userProfile;
        }

        public void Migrate(ApplicationInfo applicationInfo)
        {
            using var scope = GetUserScope(_userProfile);

            var context = scope.Resolve<ICreateMaterializedViewsReadContext>();
            var commandDispatcher = scope.Resolve<IDispatchCommandsForBackgroundOperation>();

            using var views = context.Create();

            var issueDetails = views.View<IssueDetailsView>();
            var issuesListsAssignations = views.View<IssueListsAssignationsView>();

            // The inner join drops issues that have no assignation row. Distinct makes an issue
            // with two matching "Unplanned" rows yield one command instead of two. ToList ends the
            // view query before the commands and their Id<Issue> wrappers are built in memory.
            var assignationsToUpdate = issueDetails
                .Join(
                    issuesListsAssignations,
                    issue => issue.Id,
                    listsAssignation => listsAssignation.IssueId,
                    (issue, listsAssignation) => new {issue, listsAssignation})
                .Where(h =>
                    h.issue.IsDeleted == false
                    && h.listsAssignation.ListName == "Unplanned")
                .Select(h => h.issue.Id)
                .Distinct()
                .ToList()
                .Select(x => new AssignUnplannedIssueToToday()
                {
                    IssueId = new Id<Issue>(x),
                    OwnerUserId = _userProfile.UserId
                })
                .ToList();

            // Wait blocks until the returned task completes. An empty list is passed when nothing
            // matched.
            commandDispatcher.SendAsync(assignationsToUpdate).Wait();
        }

        private ILifetimeScope GetUserScope(UserProfile profile)
        {
            return _rootScope.BeginUserLifetimeScope(profile);
        }
    }
}
