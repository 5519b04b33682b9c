/*
 * Domain event carrying an issue id and a collaborator id, flagged for remote list assignation and
 * notification handling and built through its public constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.RequesterInvitationReverted;

/// <summary>
/// The attribute message points callers to RequesterInvitationRevertedV2, and any use of this type
/// raises a compiler warning.
/// </summary>
[Obsolete("Use RequesterInvitationRevertedV2 instead")]
public class RequesterInvitationRevertedV1 :
    DomainEvent,
    IIssueEvent,
    IChangeRemoteIssueListAssignation,
    IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    protected RequesterInvitationRevertedV1()
    {
    }

    public RequesterInvitationRevertedV1(Id<Issue> issueId, Id<User> collaboratorId)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
