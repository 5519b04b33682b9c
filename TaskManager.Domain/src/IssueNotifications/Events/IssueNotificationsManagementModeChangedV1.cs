/*
 * Marked obsolete; carries a stream id, issue and new management mode. With no public constructor
 * and only protected setters, just derived types or reflection-based code can create and fill it.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

[Obsolete]
public class IssueNotificationsManagementModeChangedV1 : DomainEvent
{
    public Id<IssueNotifications> Id { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public ManagementMode NewManagementMode { get; protected set; }

    protected IssueNotificationsManagementModeChangedV1()
    {
    }
}
