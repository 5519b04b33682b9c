/*
 * Gets a user's notifications for an issue, returning the stored aggregate when the repository has
 * one. Otherwise it creates a fresh one from a generated id and the supplied lock info. The
 * created aggregate is not saved here; handlers such as the initialize and update handlers save it
 * with their command.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.Domain.IssueNotifications;

namespace TaskManager.Application.IssueNotifications;

public class IssueNotificationsProvider : IProvideIssueNotifications
{
    private readonly IIssueNotificationsRepository _notifications;
    private readonly IGenerateIssueNotificationsId _issueNotificationsIds;

    public IssueNotificationsProvider(
        IGenerateIssueNotificationsId issueNotificationsIds,
        IIssueNotificationsRepository notifications)
    {
        _issueNotificationsIds = issueNotificationsIds;
        _notifications = notifications;
    }

    public TaskManager.Domain.IssueNotifications.IssueNotifications ProvideFor(Id<User> userId, Id<Issue> issueId, IProvideIssueLockInfo lockInfo)
    {
        var notifications = _notifications.GetForIssue(userId, issueId);

        if (notifications is not null)
            return notifications;

        // Reached only when nothing is stored for this user and issue.
        var notificationsId = _issueNotificationsIds.GenerateForIssue(userId, issueId);

        return TaskManager.Domain.IssueNotifications.IssueNotifications.Create(notificationsId, issueId, userId, lockInfo);
    }
}
