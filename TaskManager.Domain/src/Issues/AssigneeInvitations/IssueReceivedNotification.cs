/*
 * Event-sourced aggregate for a notification that an issue was received: every state change is
 * recorded by applying an event, and each private When overload sets state from one event type.
 * Dismiss, Snooze and Activate each apply a counter-update event before their own event, so the
 * counter rises by one per change. Activate reads the counter right after bumping it, so it
 * depends on Apply having already run the counter's When handler.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations.Events;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Issues.AssigneeInvitations;

public class IssueReceivedNotification : EventSourcedEntity<IssueReceivedNotification>
{
    private DateTime? _snoozedAt;

    private Id<Users.User> _assigneeId;

    private int _changeCounter = 0;

    public override Id<IssueReceivedNotification> Id { get; protected set; } = default!;

    public Id<Issue> IssueId { get; protected set; } = default!;

    public DateTime? DismissedAt { get; private set; }

    public IssueReceivedNotification(
        IEnumerable<IEvent> domainEvents,
        int streamVersion)
        : base(domainEvents, streamVersion) { }

    internal IssueReceivedNotification(
        Id<IssueReceivedNotification> id,
        Id<Issue> issueId,
        Id<IssueAssigneeInvitation> issueAssigneeInvitationId,
        Id<Users.User> assigneeId,
        Id<Users.User> requesterId)
    {
        // A new notification starts from the V3 creation event, which is the only creation shape
        // this class handles.
        Apply(new IssueReceivedNotificationCreatedV3(id, issueId, issueAssigneeInvitationId, assigneeId,
            requesterId));
    }

    private void When(IssueReceivedNotificationCreatedV3 notificationCreated)
    {
        Id = notificationCreated.Id;
        IssueId = notificationCreated.IssueId;
        _assigneeId = notificationCreated.AssigneeId;
    }

    /// <summary>
    /// Always returns true and does not check for an earlier dismissal, so a second call adds two
    /// more events and moves DismissedAt; dismissal also clears the snooze time.
    /// </summary>
    public bool Dismiss()
    {
        IncrementChangeCounter();
        Apply(new IssueReceivedNotificationDismissedV1(Id, IssueId, ApplicationTime.UtcNow));
        return true;
    }

    private void When(IssueReceivedNotificationDismissedV1 notificationDismissed)
    {
        DismissedAt = notificationDismissed.DismissedAt;
        _snoozedAt = null;
    }

    public void Snooze(DateTime lockedAt)
    {
        // A dismissed notification ignores Snooze completely: neither a counter event nor a snooze
        // event is applied.
        if (DismissedAt is not null)
        {
            return;
        }

        IncrementChangeCounter();
        Apply(new IssueReceivedNotificationSnoozedV1(Id, IssueId, lockedAt));
    }

    private void When(IssueReceivedNotificationSnoozedV1 notificationSnoozed)
    {
        _snoozedAt = notificationSnoozed.SnoozedAt;
    }

    private void When(IssueReceivedNotificationActivatedV1 notificationActivated)
    {
        _snoozedAt = null;
        // Activation clears both dismissal and snooze, so a later Snooze is accepted again.
        DismissedAt = null;
    }

    public void Activate(DateTime activatedAt)
    {
        IncrementChangeCounter();
        // With a counter of 2, IncrementChangeCounter applies 3, so activationId becomes the
        // notification id followed by /3.
        var activationId = $"{Id}/{_changeCounter}";
        Apply(new IssueReceivedNotificationActivatedV1(
            Id,
            IssueId,
            _assigneeId,
            activatedAt,
            activationId
        ));
    }

    private void IncrementChangeCounter()
    {
        Apply(new IssueReceivedNotificationChangeCounterUpdatedV1(
            Id,
            IssueId,
            _changeCounter + 1
        ));
    }

    private void When(IssueReceivedNotificationChangeCounterUpdatedV1 updated)
    {
        _changeCounter = updated.ActivationId;
    }
}
