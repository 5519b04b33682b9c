/*
 * Defines the events in the life of an issue-received notification: creation in three shapes,
 * dismissal, snoozing, activation and a change-counter update. Each carries the notification id
 * and the issue id, and only the dismissal and activation events also offer GetIssueId. The
 * IssueReceivedNotification aggregate applies the V3 creation event and the other four as its
 * state changes. The V1 and V2 creation constructors are Obsolete with error: true, so any call to
 * them fails to compile.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Events;
using IDomainEvent = TaskManager.EventSourcing.Events.IDomainEvent;

namespace TaskManager.Domain.Issues.AssigneeInvitations.Events;

/// <summary>
/// Implemented by the three creation events and the dismissal event, but not by the snooze,
/// activation or counter events, so code that filters on this interface sees only those four.
/// </summary>
public interface IIssueReceivedNotificationEvent
{
    Id<Issue> IssueId { get; }
    
    Id<IssueReceivedNotification> Id { get; }
}

public class IssueReceivedNotificationCreatedV1 : DomainEvent, IIssueReceivedNotificationEvent
{
    /// <summary>
    /// Unlike the other ids here, Id has a public setter in all three creation events, so any code
    /// holding the event can reassign it.
    /// </summary>
    public Id<IssueReceivedNotification> Id { get; set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;
    public Id<Users.User> AssigneeId { get; protected set; } = default!;
    public Id<Users.User> RequesterId { get; protected set; } = default!;

    protected IssueReceivedNotificationCreatedV1() { }

    /// <summary>
    /// error: true turns every call to this constructor into a compile error, leaving the protected
    /// constructor as the only way compiled code can create a V1.
    /// </summary>
    [Obsolete("Use IssueReceivedNotificationCreatedV3  instead", error: true)]
    public IssueReceivedNotificationCreatedV1(Id<IssueReceivedNotification> id, Id<Issue> issueId, 
        Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Users.User> assigneeId,
        Id<Users.User> requesterId)
    {
        Id = id;
        IssueId = issueId;
        AssigneeInvitationId = assigneeInvitationId;
        AssigneeId = assigneeId;
        RequesterId = requesterId;
    }
}

public class IssueReceivedNotificationCreatedV2 : DomainEvent, IIssueReceivedNotificationEvent
{
    public Id<IssueReceivedNotification> Id { get; set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;
    public Id<Users.User> AssigneeId { get; protected set; } = default!;
    public Id<Users.User> RequesterId { get; protected set; } = default!;

    /// <summary>
    /// Only V2 records a workgroup, and its setter is public; V3 returns to V1's set of fields.
    /// </summary>
    public Id<Domain.Workgroups.Workgroup>? WorkgroupId { get; set; }

    protected IssueReceivedNotificationCreatedV2() { }

    [Obsolete("Use IssueReceivedNotificationCreatedV3  instead", error: true)]
    public IssueReceivedNotificationCreatedV2(Id<IssueReceivedNotification> id, Id<Issue> issueId, 
        Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Users.User> assigneeId,
        Id<Users.User> requesterId, Id<Domain.Workgroups.Workgroup>? workgroupId)
    {
        Id = id;
        IssueId = issueId;
        AssigneeInvitationId = assigneeInvitationId;
        AssigneeId = assigneeId;
        RequesterId = requesterId;
        WorkgroupId = workgroupId;
    }
}

public class IssueReceivedNotificationCreatedV3 : DomainEvent, IIssueReceivedNotificationEvent
{
    public Id<IssueReceivedNotification> Id { get; set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; } = default!;
    public Id<Users.User> AssigneeId { get; protected set; } = default!;
    public Id<Users.User> RequesterId { get; protected set; } = default!;

    protected IssueReceivedNotificationCreatedV3() { }

    /// <summary>
    /// Chains to the five-id constructor, then passes sourceEvent to CloneCommonProperties, so the
    /// ids are already set when the base method runs.
    /// </summary>
    public IssueReceivedNotificationCreatedV3(Id<IssueReceivedNotification> id, Id<Issue> issueId,
        Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Users.User> assigneeId,
        Id<Users.User> requesterId,
        IDomainEvent sourceEvent)
        : this(id, issueId, assigneeInvitationId, assigneeId, requesterId)
    {
        base.CloneCommonProperties(sourceEvent);
    }

    public IssueReceivedNotificationCreatedV3(Id<IssueReceivedNotification> id, Id<Issue> issueId,
        Id<IssueAssigneeInvitation> assigneeInvitationId, Id<Users.User> assigneeId,
        Id<Users.User> requesterId)
    {
        Id = id;
        IssueId = issueId;
        AssigneeInvitationId = assigneeInvitationId;
        AssigneeId = assigneeId;
        RequesterId = requesterId;
    }
}

public class IssueReceivedNotificationDismissedV1 : DomainEvent, IIssueReceivedNotificationEvent
{
    /// <summary>
    /// The time comes from the caller; the aggregate's Dismiss passes ApplicationTime.UtcNow.
    /// </summary>
    public DateTime DismissedAt { get; protected set; }

    public Id<Issue> IssueId { get; protected set; } = default!;

    public Id<IssueReceivedNotification> Id { get; protected set; } = default!;

    protected IssueReceivedNotificationDismissedV1() { }

    public IssueReceivedNotificationDismissedV1(Id<IssueReceivedNotification> id, Id<Issue> issueId, 
        DateTime dismissedAt)
    {
        DismissedAt = dismissedAt;
        IssueId = issueId;
        Id = id;
    }
    
    public IssueReceivedNotificationDismissedV1(Id<IssueReceivedNotification> id, Id<Issue> issueId, 
        DateTime dismissedAt, IDomainEvent @event)
        : this(id, issueId, dismissedAt)
    {
        base.CloneCommonProperties(@event);
    }

    public Id<Issue> GetIssueId() => IssueId;
}

/// <summary>
/// Implements no interface and has no GetIssueId, unlike the dismissal and activation events.
/// </summary>
public class IssueReceivedNotificationSnoozedV1 : DomainEvent
{
    public DateTime SnoozedAt { get; protected set; }

    public Id<Issue> IssueId { get; protected set; } = default!;

    public Id<IssueReceivedNotification> Id { get; protected set; } = default!;

    protected IssueReceivedNotificationSnoozedV1() { }

    public IssueReceivedNotificationSnoozedV1(Id<IssueReceivedNotification> id, Id<Issue> issueId, 
        DateTime snoozedAt)
    {
        SnoozedAt = snoozedAt;
        IssueId = issueId;
        Id = id;
    }
}

/// <summary>
/// The aggregate builds ActivationId from the notification id and its change counter, so each
/// activation of one notification gets a different string.
/// </summary>
public class IssueReceivedNotificationActivatedV1 : DomainEvent, IChangeIssueNotifications
{
    public DateTime ActivatedAt { get; protected set; }

    public Id<Issue> IssueId { get; protected set; } = default!;

    public Id<IssueReceivedNotification> Id { get; protected set; } = default!;

    public Id<Users.User> AssigneeId { get; protected set; } = default!;
    
    /// <summary>
    /// Unlike the other properties of this event, ActivationId has a public setter.
    /// </summary>
    public string ActivationId { get; set; } = default!;

    protected IssueReceivedNotificationActivatedV1() { }

    public IssueReceivedNotificationActivatedV1(Id<IssueReceivedNotification> id, Id<Issue> issueId, 
        Id<Users.User> assigneeId, DateTime activatedAt, string activationId)
    {
        ActivationId = activationId;
        ActivatedAt = activatedAt;
        AssigneeId = assigneeId;
        IssueId = issueId;
        Id = id;
    }

    public Id<Issue> GetIssueId() => IssueId;
}

/// <summary>
/// ActivationId here is an int that the aggregate fills with its change counter plus one and then
/// copies back into that counter; a counter of 4, for example, yields an event carrying 5.
/// </summary>
public class IssueReceivedNotificationChangeCounterUpdatedV1 : DomainEvent
{
    public Id<IssueReceivedNotification> Id { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public int ActivationId { get; protected set; } = default!;
    
    protected IssueReceivedNotificationChangeCounterUpdatedV1() { }

    public IssueReceivedNotificationChangeCounterUpdatedV1(Id<IssueReceivedNotification> id, Id<Issue> issueId, int activationId)
    {
        Id = id;
        IssueId = issueId;
        ActivationId = activationId;
    }
}
