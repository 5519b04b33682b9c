/*
 * Domain event built from role-typed wrappers (Editor, PreviousRequester, NewRequester and an
 * optional Assignee), which the main constructor unwraps into plain user ids. A second constructor
 * also copies common properties from a source event.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.RequesterSet;

public class RequesterSetV2 :
    DomainEvent,
    IIssueEvent,
    IChangeRemoteIssueListAssignation,
    IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; }

    public Id<User> PreviousRequesterUserId { get; protected set; }

    public Id<User> NewRequesterUserId { get; protected set; }

    public Id<User>? AssigneeUserId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    protected RequesterSetV2()
    {
    }

    /// <summary>
    /// This chains to the five-argument constructor first, so the ids are set before
    /// CloneCommonProperties copies from the source event.
    /// </summary>
    public RequesterSetV2(
        Id<Issue> issueId,
        Editor editor,
        PreviousRequester previousRequester,
        NewRequester newRequester,
        Assignee? assignee,
        IDomainEvent sourceEvent) : this(issueId, editor, previousRequester, newRequester, assignee)
    {
        CloneCommonProperties(sourceEvent);
    }

    public RequesterSetV2(
        Id<Issue> issueId,
        Editor editor,
        PreviousRequester previousRequester,
        NewRequester newRequester,
        Assignee? assignee)
    {
        IssueId = issueId;
        CollaboratorId = editor.UserId;
        PreviousRequesterUserId = previousRequester.UserId;
        NewRequesterUserId = newRequester.UserId;
        // A null assignee yields a null AssigneeUserId; otherwise the wrapper's UserId is stored.
        AssigneeUserId = assignee?.UserId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
