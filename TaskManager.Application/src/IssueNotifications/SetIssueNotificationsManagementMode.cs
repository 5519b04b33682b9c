/*
 * Command carrying an issue id and a new management mode; the protected constructor allows
 * creation only from derived types or through reflection.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueNotifications;

public class SetIssueNotificationsManagementMode : Command
{
    public Id<Issue> IssueId { get; set; }
    public ManagementMode NewManagementMode { get; set; }

    protected SetIssueNotificationsManagementMode()
    {
    }
}
