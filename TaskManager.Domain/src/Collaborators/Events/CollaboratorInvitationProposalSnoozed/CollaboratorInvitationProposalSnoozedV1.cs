/*
 * Two versions of the event recording when a collaborator's invitation proposal was snoozed. Both
 * carry the same collaborator id, user id and time. V1's public constructor is obsolete. V2 adds a
 * constructor that copies the common DomainEvent properties from an existing event. SnoozedAt is
 * stored exactly as passed, with no change of DateTime kind.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorInvitationProposalSnoozed;

public class CollaboratorInvitationProposalSnoozedV1 : DomainEvent
{
    protected CollaboratorInvitationProposalSnoozedV1()
    { }

    [Obsolete("Use CollaboratorInvitationProposalSnoozedV2 instead")]
    public CollaboratorInvitationProposalSnoozedV1(Id<Collaborator> collaboratorId, Id<User> collaboratorUserId, DateTime snoozedAt)
    {
        CollaboratorId = collaboratorId;
        CollaboratorUserId = collaboratorUserId;
        SnoozedAt = snoozedAt;
    }

    public Id<Collaborator> CollaboratorId { get; protected set; }
    public Id<User> CollaboratorUserId { get; protected set; }

    public DateTime SnoozedAt { get; protected set; }
}

public class CollaboratorInvitationProposalSnoozedV2 : DomainEvent
{
    protected CollaboratorInvitationProposalSnoozedV2()
    { }

    public CollaboratorInvitationProposalSnoozedV2(Id<Collaborator> collaboratorId, Id<User> collaboratorUserId, DateTime snoozedAt)
    {
        CollaboratorId = collaboratorId;
        CollaboratorUserId = collaboratorUserId;
        SnoozedAt = snoozedAt;
    }
    /// <summary>
    /// Same values, plus the properties copied from domainEvent.
    /// </summary>
    public CollaboratorInvitationProposalSnoozedV2(Id<Collaborator> collaboratorId, Id<User> collaboratorUserId, DateTime snoozedAt, IDomainEvent domainEvent) : this(collaboratorId, collaboratorUserId, snoozedAt)
    {
        CloneCommonProperties(domainEvent);
    }

    public Id<Collaborator> CollaboratorId { get; protected set; }
    public Id<User> CollaboratorUserId { get; protected set; }

    public DateTime SnoozedAt { get; protected set; }
}
