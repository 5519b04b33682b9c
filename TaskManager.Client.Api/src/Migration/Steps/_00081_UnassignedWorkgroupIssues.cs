/*
 * Dispatches a RecalculateIssueListsAssignation command for each non-deleted issue that has a
 * "Delegated" list assignation, owned by the profile's user. Migrate opens a user scope and joins
 * the issue-details view with the list-assignations view on issue id. It reduces the matches to
 * distinct ids and hands the resulting commands to the background-operation dispatcher, blocking
 * until the task completes.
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
    public class _00081_UnassignedWorkgroupIssues : IMigrationStep
    {
        private readonly ILifetimeScope _rootScope;
        private readonly UserProfile _userProfile;
        public _00081_UnassignedWorkgroupIssues(ILifetimeScope rootScope, UserProfile userProfile)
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

            // The inner join keeps only issues with at least one assignation row. The filter then
            // requires a "Delegated" row on a non-deleted issue. Distinct means an issue listed
            // twice still gets one recalculation. ToList materializes the ids before the commands
            // are built in memory.
            var assignationsToUpdate = issueDetails
                .Join(
                    issuesListsAssignations,
                    issue => issue.Id,
                    listsAssignation => listsAssignation.IssueId,
                    (issue, listsAssignation) => new {issue, listsAssignation})
                .Where(h =>
                    h.issue.IsDeleted == false
                    && h.listsAssignation.ListName == "Delegated")
                .Select(h => h.issue.Id)
                .Distinct()
                .ToList()
                .Select(x => new RecalculateIssueListsAssignation()
                {
                    IssueId = new Id<Issue>(x),
                    OwnerUserId = _userProfile.UserId,
                })
                .ToList();

            // Wait makes the step finish only after the returned task completes, even for an empty
            // list.
            commandDispatcher.SendAsync(assignationsToUpdate).Wait();
        }

        private ILifetimeScope GetUserScope(UserProfile profile)
        {
            return _rootScope.BeginUserLifetimeScope(profile);
        }
    }
}
