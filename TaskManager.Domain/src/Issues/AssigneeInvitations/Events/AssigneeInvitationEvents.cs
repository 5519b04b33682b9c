/*
 * Defines the events that record an issue's assignee invitation: creation in four successive
 * shapes, inviter changes, setting and clearing a designated acceptor, cancellation, acceptance,
 * rejection and reversion. Every class derives from DomainEvent and holds ids, plus a few flags,
 * behind protected setters, so only a constructor or derived code can assign them. Every class
 * except InviterChangedV1 exposes its issue through GetIssueId. Several constructors take an
 * existing event and pass it to CloneCommonProperties after setting their own fields, so a newer
 * event shape can be built from an older or related one.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.Events;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using IDomainEvent = TaskManager.EventSourcing.Events.IDomainEvent;

namespace TaskManager.Domain.Issues.AssigneeInvitations.Events;

/// <summary>
/// Implemented by the four creation events and by the cancellation, acceptance, rejection and
/// reversion events, so code can read IssueId from any of them without knowing the concrete class;
/// the designated acceptor events and InviterChangedV1 do not implement it.
/// </summary>
public interface IChangeAssigneeInvitation : IIssueEvent
{
    Id<Issue> IssueId { get; }
}

/// <summary>
/// The Obsolete markers on V1 to V3 point to this class, and unlike them it stores only the
/// invitation, the issue and the inviter, with no invited users, workgroup or direct assignee.
/// </summary>
public class IssueAssigneeInvitationCreatedV4 : DomainEvent,
    IChangeAssigneeInvitation, IChangeRemoteIssueListAssignation, IInitializeStream
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;

    public Id<Issue> IssueId { get; protected set; } = default!;

    public Id<User> InviterId { get; protected set; } = default!;

    /// <summary>
    /// Leaves every id at default!, so an instance made this way is complete only once its
    /// protected setters have been filled; every event class here has the same kind of constructor.
    /// </summary>
    protected IssueAssigneeInvitationCreatedV4() { }

    public IssueAssigneeInvitationCreatedV4(Id<IssueAssigneeInvitation> invitationId, Id<Issue> issueId,
        Id<User> inviterId)
    {
        AssigneeInvitationId = invitationId;
        IssueId = issueId;
        InviterId = inviterId;
    }

    /// <summary>
    /// Chains to the three-id constructor first, then passes sourceEvent to the base
    /// CloneCommonProperties, so a V4 can be built from another event of any type.
    /// </summary>
    public IssueAssigneeInvitationCreatedV4(
        Id<IssueAssigneeInvitation> invitationId, Id<Issue> issueId, Id<User> inviterId,
        IDomainEvent sourceEvent)
        : this(invitationId, issueId, inviterId)
    {
        base.CloneCommonProperties(sourceEvent);
    }

    public Id<Issue> GetIssueId() => IssueId;
}

/// <summary>
/// Carries both the previous and the new inviter, so the change can be read from this event alone;
/// it implements no invitation interface and has no GetIssueId.
/// </summary>
public class InviterChangedV1 : DomainEvent
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;

    public Id<Issue> IssueId { get; protected set; } = default!;
        
    public Id<User> NewInviterId { get; protected set; } = default!;
        
    public Id<User> OldInviterId { get; protected set; } = default!;

    protected InviterChangedV1() { }

    public InviterChangedV1(Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Issue> issueId, 
        Id<User> oldInviterId, Id<User> newInviterId)
    {
        AssigneeInvitationId = assigneeInvitationId;
        IssueId = issueId;
        OldInviterId = oldInviterId;
        NewInviterId = newInviterId;
    }
}
    
/// <summary>
/// Names a user as the invitation's designated acceptor; DesignatedAcceptorClearedV1 carries the
/// same three ids for the reverse step.
/// </summary>
public class DesignatedAcceptorSetV1 : DomainEvent
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;
    public Id<User> DesignatedAcceptorUserId { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;

    protected DesignatedAcceptorSetV1() { }

    public DesignatedAcceptorSetV1(Id<IssueAssigneeInvitation> assigneeInvitationId, 
        Id<Issue> issueId,
        Id<User> designatedAcceptorUserId)
    {
        AssigneeInvitationId = assigneeInvitationId;
        IssueId = issueId;
        DesignatedAcceptorUserId = designatedAcceptorUserId;
    }
    
    /// <summary>
    /// EventId is assigned after CloneCommonProperties, so the eventId argument is the value that
    /// remains even if the cloned common properties include an event id.
    /// </summary>
    public DesignatedAcceptorSetV1(Id<IssueAssigneeInvitation> assigneeInvitationId, 
        Id<Issue> issueId,
        Id<User> designatedAcceptorUserId, 
        IDomainEvent sourceEvent,
        long eventId)
        : this(assigneeInvitationId, issueId, designatedAcceptorUserId)
    {
        base.CloneCommonProperties(sourceEvent);
        EventId = eventId;
    }
        
    public Id<Issue> GetIssueId() => IssueId;
}
    
/// <summary>
/// Keeps the id of the acceptor whose designation ended rather than a null, and unlike the set
/// event it also implements IChangeIssueNotifications.
/// </summary>
public class DesignatedAcceptorClearedV1 : DomainEvent, IChangeIssueNotifications
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;
    public Id<User> DesignatedAcceptorUserId { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
        
    protected DesignatedAcceptorClearedV1() { }

    public DesignatedAcceptorClearedV1(Id<IssueAssigneeInvitation> assigneeInvitationId, 
        Id<Issue> issueId,
        Id<User> designatedAcceptorUserId)
    {
        AssigneeInvitationId = assigneeInvitationId;
        IssueId = issueId;
        DesignatedAcceptorUserId = designatedAcceptorUserId;
    }
        
    public Id<Issue> GetIssueId() => IssueId;
}
    

/// <summary>
/// The earliest creation shape, with one requester and one assignee; its constructor is Obsolete,
/// which only warns at new call sites, so the class and its protected constructor stay usable.
/// </summary>
public class IssueAssigneeInvitationCreatedV1 : DomainEvent, IInitializeStream, IChangeAssigneeInvitation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;

    public Id<Issue> IssueId { get; protected set; } = default!;

    public Id<User> RequesterId { get; protected set; } = default!;

    public Id<User> AssigneeId { get; protected set; } = default!;

    protected IssueAssigneeInvitationCreatedV1() { }

    [Obsolete("Use IssueAssigneeInvitationCreatedV4")]
    public IssueAssigneeInvitationCreatedV1(Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Issue> issueId,
        Id<User> requesterId, Id<User> assigneeId)
    {
        AssigneeInvitationId = assigneeInvitationId;
        IssueId = issueId;
        RequesterId = requesterId;
        AssigneeId = assigneeId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}

/// <summary>
/// Replaces V1's single AssigneeId with a set of invited users plus an optional workgroup.
/// </summary>
public class IssueAssigneeInvitationCreatedV2 : DomainEvent,IInitializeStream, IChangeAssigneeInvitation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;

    public Id<Issue> IssueId { get; protected set; } = default!;

    public Id<User> RequesterId { get; protected set; } = default!;

    public IEnumerable<Id<User>> InvitedUsersIds { get; protected set; } = default!;

    /// <summary>
    /// Nullable, so a V2 invitation may name no workgroup at all.
    /// </summary>
    public Id<Workgroup>? InvitedWorkgroupId { get; protected set; } = default!;

    protected IssueAssigneeInvitationCreatedV2() { }

    [Obsolete("Use IssueAssigneeInvitationCreatedV4")]
    public IssueAssigneeInvitationCreatedV2(Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Issue> issueId,
        Id<User> requesterId, IEnumerable<Id<User>> invitedUsersIds, Id<Workgroup>? invitedWorkgroup)
    {
        AssigneeInvitationId = assigneeInvitationId;
        IssueId = issueId;
        RequesterId = requesterId;
        // The enumerable is stored as passed, not copied, so a lazy query is re-evaluated on every
        // enumeration and later changes to a passed list show through.
        InvitedUsersIds = invitedUsersIds;
        InvitedWorkgroupId = invitedWorkgroup;
    }

    public Id<Issue> GetIssueId() => IssueId;
}

/// <summary>
/// The whole class is Obsolete and has only a protected constructor, so code outside derived
/// classes cannot create it with new; it adds DirectAssigneeId and IsRejectable to the V2 fields.
/// </summary>
[Obsolete("Use IssueAssigneeInvitationCreatedV4")]
public class IssueAssigneeInvitationCreatedV3 : DomainEvent, 
    IInitializeStream, IChangeAssigneeInvitation, IChangeRemoteIssueListAssignation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;

    public Id<Issue> IssueId { get; protected set; } = default!;

    public Id<User> RequesterId { get; protected set; } = default!;

    public IEnumerable<Id<User>> InvitedUsersIds { get; protected set; } = default!;

    public Id<Workgroup>? InvitedWorkgroupId { get; protected set; } = default!;
            
    public Id<User>? DirectAssigneeId { get; protected set; } = default!;
        
    public bool IsRejectable { get; protected set; }

    protected IssueAssigneeInvitationCreatedV3() { }

    public Id<Issue> GetIssueId() => IssueId;
}

/// <summary>
/// Obsolete and, like V3, has only a protected constructor, so code outside derived classes cannot
/// create it with new.
/// </summary>
[Obsolete]
public class IssueAssigneeInvitationCancelledV2 : DomainEvent, 
    IChangeAssigneeInvitation, IChangeRemoteIssueListAssignation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;

    public Id<Issue> IssueId { get; protected set; } = default!;

    public Id<User> RequesterId { get; protected set; } = default!;

    protected IssueAssigneeInvitationCancelledV2() { }

    public Id<Issue> GetIssueId() => IssueId;
}

/// <summary>
/// Records which user accepted. Of all the events here it implements the most interfaces, adding
/// IChangeIssueNotifications to the creation-style set.
/// </summary>
public class IssueAssigneeInvitationAcceptedV1 : DomainEvent, 
    IInitializeStream, IChangeAssigneeInvitation, IChangeRemoteIssueListAssignation, IChangeIssueNotifications
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;

    public Id<User> AssigneeId { get; protected set; } = default!;

    public Id<Issue> IssueId { get; protected set; } = default!;

    protected IssueAssigneeInvitationAcceptedV1() { }

    public IssueAssigneeInvitationAcceptedV1(Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Issue> issueId,
        Id<User> assigneeId)
    {
        AssigneeInvitationId = assigneeInvitationId;
        IssueId = issueId;
        AssigneeId = assigneeId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}

/// <summary>
/// Carries both the requester and the rejecting assignee, whereas acceptance carries only the
/// assignee.
/// </summary>
public class IssueAssigneeInvitationRejectedV1 : DomainEvent, 
    IInitializeStream, IChangeAssigneeInvitation, IChangeIssueNotifications
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;

    public Id<Issue> IssueId { get; protected set; } = default!;

    public Id<User> RequesterId { get; protected set; } = default!;

    public Id<User> AssigneeId { get; protected set; } = default!;

    protected IssueAssigneeInvitationRejectedV1() { }

    public IssueAssigneeInvitationRejectedV1(Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Issue> issueId,
        Id<User> requesterId, Id<User> assigneeId)
    {
        AssigneeInvitationId = assigneeInvitationId;
        IssueId = issueId;
        RequesterId = requesterId;
        AssigneeId = assigneeId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}

public class IssueAssigneeInvitationRevertedV1 : DomainEvent, 
    IInitializeStream, IChangeAssigneeInvitation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;

    public Id<Issue> IssueId { get; protected set; } = default!;

    public Id<User> RequesterId { get; protected set; } = default!;

    public Id<User> AssigneeId { get; protected set; } = default!;

    protected IssueAssigneeInvitationRevertedV1() { }

    /// <summary>
    /// Obsolete in favour of V2, which drops AssigneeId and IInitializeStream and adds
    /// IChangeRemoteIssueListAssignation.
    /// </summary>
    [Obsolete("Use IssueAssigneeInvitationRevertedV2")]
    public IssueAssigneeInvitationRevertedV1(Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Issue> issueId,
        Id<User> requesterId, Id<User> assigneeId)
    {
        AssigneeInvitationId = assigneeInvitationId;
        IssueId = issueId;
        RequesterId = requesterId;
        AssigneeId = assigneeId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}

public class IssueAssigneeInvitationRevertedV2 : DomainEvent, 
    IChangeAssigneeInvitation, IChangeRemoteIssueListAssignation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;

    public Id<Issue> IssueId { get; protected set; } = default!;

    public Id<User> RequesterId { get; protected set; } = default!;

    protected IssueAssigneeInvitationRevertedV2() { }

    public IssueAssigneeInvitationRevertedV2(Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Issue> issueId,
        Id<User> requesterId)
    {
        AssigneeInvitationId = assigneeInvitationId;
        IssueId = issueId;
        RequesterId = requesterId;
    }

    /// <summary>
    /// Builds a V2 from a V1 reversion. V1's AssigneeId has no place in V2, and the ids come from
    /// the arguments rather than from sourceEvent, so the caller must pass values that match it.
    /// </summary>
    public IssueAssigneeInvitationRevertedV2(Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Issue> issueId,
        Id<User> requesterId, IssueAssigneeInvitationRevertedV1 sourceEvent)
        : this(assigneeInvitationId, issueId, requesterId)
    {
        base.CloneCommonProperties(sourceEvent);
    }

    public Id<Issue> GetIssueId() => IssueId;
}
