/*
 * Domain event naming an issues list by id and name plus the collaborator id, all fixed at
 * construction.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Events.IssuesOrderReset;

public class IssuesOrderResetV1 : DomainEvent
{
    /// <summary>
    /// These are get-only properties, so the protected parameterless constructor leaves all three
    /// at their defaults.
    /// </summary>
    public Id<IssuesList> Id { get; }

    public Id<User> CollaboratorUserId { get; }

    public string ListName { get; }

    protected IssuesOrderResetV1()
    {
    }

    public IssuesOrderResetV1(
        Id<IssuesList> id,
        Id<User> collaboratorUserId,
        string listName)
    {
        Id = id;
        CollaboratorUserId = collaboratorUserId;
        ListName = listName;
    }
}
