/*
 * Domain event holding an issue id, a collaborator id and a title string, set by its public
 * constructor. It implements no interfaces beyond DomainEvent.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.TitleChanged;

public class TitleChangedV1 : DomainEvent
{
    public Id<User> CollaboratorId { get; protected set; }

    public string Title { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Parameterless form for subclasses or reflection.
    /// </summary>
    protected TitleChangedV1()
    {
    }

    public TitleChangedV1(Id<Issue> issueId, Id<User> collaboratorId, string title)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        Title = title;
    }
}
