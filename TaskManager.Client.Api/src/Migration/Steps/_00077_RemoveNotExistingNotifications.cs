/*
 * Dismisses inbox notifications whose subcategory is AssigneeInvitationAccepted or
 * DelegationReverted, acting as the injected user profile. Migrate opens a lifetime scope for that
 * profile and resolves a read-context factory and a command dispatcher from it. It reads the
 * matching inbox items, groups them by issue, and sends one dismiss command per issue, blocking
 * until sending finishes.
 */
using System.Linq;
using Autofac;
using TaskManager.Application;
using TaskManager.Application.IssueNotifications;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.DI;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Inbox;

namespace TaskManager.Client.Api.Migration.Steps;

public class _00077_RemoveNotExistingNotifications : IMigrationStep
{
    private readonly ILifetimeScope _rootScope;
    private readonly UserProfile _userProfile;

    public _00077_RemoveNotExistingNotifications(ILifetimeScope rootScope, UserProfile userProfile)
    {
        _rootScope = rootScope;
        _userProfile = userProfile;
    }

    public void Migrate(ApplicationInfo applicationInfo)
    {
        // Resolving from a user scope makes the read context and dispatcher work for the injected
        // profile; the using disposes the scope when Migrate returns.
        using var userScope = GetUserScope(_userProfile);
        var createViewsReadContext = userScope.Resolve<ICreateMaterializedViewsReadContext>();
        var commands = userScope.Resolve<IDispatchCommand>();
        using var readContext = createViewsReadContext.Create();

        // ToList materialises the matches, so the grouping below runs in memory over only the
        // projected fields.
        var inboxItems = readContext.View<InboxItemVNextView>()
            .Where(x => x.Subcategory == "AssigneeInvitationAccepted" || x.Subcategory == "DelegationReverted")
            .Select(x => new { x.IssueId, ViewId = x.ViewId, x.OwnerUserId })
            .ToList();

        // Builds one command per issue: for example, three matches spread over two issues give two
        // commands, one of them holding two notification ids. UserId is the migrating profile.
        // With no matches the list is empty.
        var dismissCommands = inboxItems.GroupBy(x => x.IssueId)
            .Select(x => new DismissIssueNotifications
            {
                NotificationsIds = x.Select(y => new Id<IssueNotification>(y.ViewId)).ToArray(),
                IssueId = x.Key,
                UserId = _userProfile.UserId
            })
            .ToList();
        
        // Migrate is synchronous, so Wait blocks here, and a failed send surfaces as an
        // AggregateException.
        commands.SendAsync(dismissCommands).Wait();
    }

    private ILifetimeScope GetUserScope(UserProfile profile)
    {
        return _rootScope.BeginUserLifetimeScope(profile);
    }
}
