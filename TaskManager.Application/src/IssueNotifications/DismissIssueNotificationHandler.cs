/*
 * Lets a user dismiss notifications on an issue, either one at a time through
 * DismissIssueNotification or several at once through DismissIssueNotifications. One handler
 * serves both commands. Each public Handle overload reduces its command to a user id, an issue id
 * and a collection of notification ids. The private Handle then loads that user's notification set
 * for the issue, dismisses those ids and saves the set with the command that triggered it.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueNotifications;

public class DismissIssueNotification : Command
{
    [Obsolete("Left for backward compatibility, use DismissIssueNotifications instead.")]
    public DismissIssueNotification()
    {
    }
    
    public Id<Domain.IssueNotifications.IssueNotification> NotificationId { get; set; }
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<Domain.Users.User> UserId { get; set; }
}

public class DismissIssueNotificationHandler : IHandleCommand<DismissIssueNotification>, IHandleCommand<DismissIssueNotifications>
{
    private readonly IIssueNotificationsRepository _issueNotifications;

    public DismissIssueNotificationHandler(IIssueNotificationsRepository issueNotifications)
    {
        _issueNotifications = issueNotifications;
    }

    public void Handle(DismissIssueNotifications command)
    {
        Handle(command.UserId, command.IssueId, command.NotificationsIds, command);
    }

    public void Handle(DismissIssueNotification command)
    {
        // The single id is wrapped in a one-element array so both command shapes share one load,
        // dismiss and save path.
        Handle(command.UserId, command.IssueId, new[] { command.NotificationId }, command);
    }

    private void Handle(Id<Domain.Users.User> userId, Id<Domain.Issues.Issue> issueId, IReadOnlyCollection<Id<Domain.IssueNotifications.IssueNotification>> notificationIds, ICommand command)
    {
        var issueNotifications = _issueNotifications.GetForIssue(userId, issueId);

        issueNotifications.DismissNotifications(notificationIds);

        _issueNotifications.Save(issueNotifications, command);
    }
}
