/*
 * Defines a command that names an issue, its creator and a dismissed flag. Its handler's Handle
 * body is empty, so dispatching it changes no state. The properties are publicly settable, but the
 * constructor is protected.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UserNotifications
{
    public class CreateIssueReceivedNotification : Command
    {
        protected CreateIssueReceivedNotification()
        { }
        public Id<User> IssueCreatorId { get; set; }
        public Id<Issue> IssueId { get; set; }

        public bool IsDismissed { get; set; }
    }

    public class CreateIssueReceivedNotificationHandler : IHandleCommand<CreateIssueReceivedNotification>
    {
        public void Handle(CreateIssueReceivedNotification command)
        {
        }
    }
}
