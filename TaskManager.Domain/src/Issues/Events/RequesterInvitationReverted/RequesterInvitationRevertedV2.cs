/*
 * Domain event carrying an issue id, a collaborator id and an optional pending requester id. It
 * can be built directly or from another domain event whose common properties it copies.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.RequesterInvitationReverted;

[Obsolete]
public class RequesterInvitationRevertedV2 :
    DomainEvent,
    IIssueEvent,
    IChangeRemoteIssueListAssignation,
    IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; }

    /// <summary>
    /// This property is nullable, so consumers must handle a missing value.
    /// </summary>
    public Id<User>? OldPendingRequesterId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    protected RequesterInvitationRevertedV2()
    {
    }

    public RequesterInvitationRevertedV2(Id<Issue> issueId, Id<User> collaboratorId, Id<User>? oldPendingRequesterId)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        OldPendingRequesterId = oldPendingRequesterId;
    }

    /// <summary>
    /// ChosenRequesterId is passed positionally into the oldPendingRequesterId slot of the chained
    /// constructor. That constructor runs before the common properties are cloned.
    /// </summary>
    public RequesterInvitationRevertedV2(Id<Issue> issueId, Id<User> collaboratorId, Id<User>? ChosenRequesterId, IDomainEvent domainEvent) : this(issueId, collaboratorId, ChosenRequesterId)
    {
        CloneCommonProperties(domainEvent);
    }

    public Id<Issue> GetIssueId() => IssueId;
}
