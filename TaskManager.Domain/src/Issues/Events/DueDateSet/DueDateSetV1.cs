/*
 * An event recording that a collaborator set a due date on an issue. The date is stored as a
 * DateTime converted from the project's own date type, not as the date value passed in.
 */
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common.Types;
using TaskManager.Common;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Issues.Events.DueDateSet;

public class DueDateSetV1 : DomainEvent, IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; }
    public DateTime DueDate { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    protected DueDateSetV1() { }

    public DueDateSetV1(Id<Issue> issueId, Id<User> collaboratorId, DateOnly dueDate)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        // The alias above makes DateOnly mean TaskManager.Common.Types.DateOnly, so ToDateTime
        // here is that type's conversion, and only its DateTime result is kept.
        DueDate = dueDate.ToDateTime();
    }

    public Id<Issue> GetIssueId() => IssueId;
}
