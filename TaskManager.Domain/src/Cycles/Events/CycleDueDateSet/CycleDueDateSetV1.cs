/*
 * Abstract base event recording a due date set for one collaborator on an issue in a cycle; the
 * daily, weekly and monthly due-date events extend it with their own shift data.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Cycles.Events.CycleDueDateSet;

public abstract class CycleDueDateSetV1 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public Id<Issues.Issue> IssueId { get; protected set; }
    public Id<User> CollaboratorId { get; protected set; }
    public DateTime DueDate { get; protected set; }

    protected CycleDueDateSetV1()
    {
    }

    public CycleDueDateSetV1(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> collaboratorId,
        DateOnly dueDate)
    {
        CycleId = cycleId;
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        // The project's DateOnly is converted to a DateTime here, so DueDate is stored and read as
        // a DateTime.
        DueDate = dueDate.ToDateTime();
    }
}
