/*
 * Dismisses inbox notifications of subcategory "UnassignedWorkgroupIssueAvailable" for the
 * profile's user. Migrate opens a user lifetime scope and resolves a view context and a command
 * dispatcher from it. It reads the matching rows from the materialized inbox view and turns them
 * into one DismissIssueNotifications command per issue. It then sends the batch and blocks until
 * that finishes, and disposes the views and the scope on return.
 */
using System.Linq;
using Autofac;
using TaskManager.Application;
using TaskManager.Application.IssueNotifications;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.DI;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Inbox;

namespace TaskManager.Client.Api.Migration.Steps
{
    using Common = TaskManager.Common;

    public class _00078_RemoveUnassignedWorkgroupIssueAvailableNotifications : IMigrationStep
    {
        private readonly ILifetimeScope _rootScope;
        private readonly UserProfile _userProfile;
        public _00078_RemoveUnassignedWorkgroupIssueAvailableNotifications(ILifetimeScope rootScope, UserProfile userProfile)
        {
            _rootScope = rootScope;
            _userProfile = userProfile;
        }

        public void Migrate(ApplicationInfo applicationInfo)
        {
            using var scope = GetUserScope(_userProfile);

            var context = scope.Resolve<ICreateMaterializedViewsReadContext>();
            var commandDispatcher = scope.Resolve<IDispatchCommand>();

            using var views = context.Create();

            // ToList runs the view query once, so the grouping below works on rows already held in
            // memory.
            var proAccessStatusChangedIssueNotificationsToDismiss = views.View<InboxItemVNextView>()
                .Where(x => x.Subcategory == "UnassignedWorkgroupIssueAvailable")
                .Select(x => new { IssueId = x.IssueId, ViewId = x.ViewId, OwnerUserId = x.OwnerUserId })
                .ToList();

            // Example: two rows for issue A and one for issue B give two commands, A with two
            // notification ids and B with one. Each ViewId is wrapped as a notification id, and
            // UserId comes from the profile.
            var dispatchCommands = proAccessStatusChangedIssueNotificationsToDismiss
                .GroupBy(x => x.IssueId)
                .Select(x => new DismissIssueNotifications
                {
                    NotificationsIds = x.Select(y => new Common.Id<Domain.IssueNotifications.IssueNotification>(y.ViewId)).ToArray(),
                    IssueId = x.Key,
                    UserId = _userProfile.UserId
                })
                .ToList();
            
            // Wait keeps Migrate synchronous. With no matching rows, an empty list is still passed
            // to the dispatcher.
            commandDispatcher.SendAsync(dispatchCommands).Wait();
        }

        /// <summary>
        /// Every service Migrate resolves comes from the scope returned here, which is bound to the
        /// given profile.
        /// </summary>
        private ILifetimeScope GetUserScope(UserProfile profile)
        {
            return _rootScope.BeginUserLifetimeScope(profile);
        }
    }
}
