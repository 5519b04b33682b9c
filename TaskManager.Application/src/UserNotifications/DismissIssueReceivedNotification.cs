/*
 * Defines a command that names an issue and its creator. Its handler's Handle body is empty, so
 * dispatching it changes no state. The properties are settable, but the constructor is protected.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UserNotifications
{
    public class DismissIssueReceivedNotification : Command
    {
        protected DismissIssueReceivedNotification()
        { }
        public Id<User> IssueCreatorId { get; set; }
        public Id<Issue> IssueId { get; set; }
    }

    public class DismissIssueReceivedNotificationHandler : IHandleCommand<DismissIssueReceivedNotification>
    {
        public void Handle(DismissIssueReceivedNotification command)
        {
        }
    }
}
