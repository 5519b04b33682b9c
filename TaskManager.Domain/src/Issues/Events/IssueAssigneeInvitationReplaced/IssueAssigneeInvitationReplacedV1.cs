/*
 * An obsolete event recording that one assignee invitation on an issue was replaced by another,
 * with the editor, the original requester and both invitation ids. It has only a protected
 * constructor and protected setters, so values are set only by subclasses or reflection;
 * GetIssueId returns IssueId for IIssueEvent.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueAssigneeInvitationReplaced;

[Obsolete]
public class IssueAssigneeInvitationReplacedV1 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> EditorId { get; protected set; }

    public Id<User> OriginalRequesterId { get; protected set; }

    public Id<IssueAssigneeInvitation> PreviousInvitationId { get; protected set; }

    public Id<IssueAssigneeInvitation> NewInvitationId { get; protected set; }

    protected IssueAssigneeInvitationReplacedV1() { }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}
