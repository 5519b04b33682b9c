/*
 * Decides whether a user added as a watcher gets notified. They are not notified when they added
 * themselves or are already the issue's assignee, its requester or the invitation's designated
 * acceptor.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications;

public static class WatcherNotificationRules
{
    public static bool ShouldNotifyUserAddedAsWatcher(Id<User> editorUserId, Id<User> userId, IIssue issue, IIssueAssigneeInvitation? invitation)
    {
        if (editorUserId == userId) return false;
        if (issue.AssigneeId == userId) return false;
        if (issue.RequesterId == userId) return false;
        if (invitation?.DesignatedAcceptorUserId == userId) return false;

        return true;
    }
}
