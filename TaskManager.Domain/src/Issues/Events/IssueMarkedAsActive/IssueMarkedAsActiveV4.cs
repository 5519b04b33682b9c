/*
 * Marked-active event with the editor, the issue, the new state, an optional previous state and an
 * optional RemovedDelay. It implements IIssueEvent, IChangeRemoteIssueListAssignation and
 * IChangeIssueNotifications. The overload taking a domain event chains to the five-argument
 * constructor first, then passes that event to the inherited CloneCommonProperties.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueMarkedAsActive;

public class IssueMarkedAsActiveV4 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation,
    IChangeIssueNotifications
{
    public Id<Users.User> EditorId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public IssueState State { get; protected set; }

    public IssueState? PreviousState { get; protected set; }

    public RemovedDelay? RemovedDelay { get; protected set; }

    protected IssueMarkedAsActiveV4()
    {
    }

    /// <summary>
    /// removedDelay comes before previousState here, the reverse of the property order.
    /// </summary>
    public IssueMarkedAsActiveV4(Id<Users.User> editorId, Id<Issue> issueId, IssueState state,
        RemovedDelay? removedDelay, IssueState? previousState)
    {
        EditorId = editorId;
        IssueId = issueId;
        State = state;
        RemovedDelay = removedDelay;
        PreviousState = previousState;
    }

    /// <summary>
    /// The source event is the first parameter here, not the last as in this file's sibling events.
    /// </summary>
    public IssueMarkedAsActiveV4(IDomainEvent domainEvent, Id<Users.User> editorId, Id<Issue> issueId,
        IssueState state, RemovedDelay? removedDelay, IssueState? previousState)
        : this(editorId, issueId, state, removedDelay, previousState)
    {
        CloneCommonProperties(domainEvent);
    }

    public Id<Issue> GetIssueId() => IssueId;
}
