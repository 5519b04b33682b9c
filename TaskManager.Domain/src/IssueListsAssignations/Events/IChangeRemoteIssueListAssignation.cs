using TaskManager.EventSourcing;

namespace TaskManager.Domain.IssueListsAssignations.Events;

/// <summary>
/// Marks issue and invitation events that change how the issue is placed in the lists of users
/// other than the one who raised them.
/// </summary>
public interface IChangeRemoteIssueListAssignation : IEvent
{
}
