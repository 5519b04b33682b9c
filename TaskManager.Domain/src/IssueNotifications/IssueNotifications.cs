/*
 * Keeps an event-sourced set of notifications for one issue and one owning user: which
 * notifications are current, which the owner has not yet seen, and whether a project lock hides
 * them. Incoming issue events enter through ProcessEvents, which skips changes it has already
 * handled, keyed by a change id that ignores the event version. It then routes each event to a
 * handler that looks at the owner's role (requester, assignee, helper, watcher or mentioned user)
 * to decide what to create, and asks the shared dismisser which current notifications to drop.
 * Every handler ends in ApplyNotifications, which raises change events only when something
 * changes, and the When overloads hold all mutations of private state. Lock and Unlock hide or
 * reactivate every current notification, and notifications created while locked start hidden;
 * Archive folds the whole state into one event whose handler restores every field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpProvided;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestCancelled;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequested;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestsReset;
using TaskManager.Domain.IssueListsAssignations.Events.IssueBecameAvailable;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueNotifications.Events;
using TaskManager.Domain.IssueNotifications.NotificationData;
using TaskManager.Domain.IssuePings.Events;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.AssigneeInvitations.Events;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Issues.Comments.Events;
using TaskManager.Domain.Issues.Events.DelayRemoved;
using TaskManager.Domain.Issues.Events.DelaySet;
using TaskManager.Domain.Issues.Events.DueDateRemoved;
using TaskManager.Domain.Issues.Events.DueDateSet;
using TaskManager.Domain.Issues.Events.IssueActivatedAfterDelay;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationAttached;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationDetached;
using TaskManager.Domain.Issues.Events.IssueAssigneeSet;
using TaskManager.Domain.Issues.Events.IssueCycleRemoved;
using TaskManager.Domain.Issues.Events.IssueCycleSet;
using TaskManager.Domain.Issues.Events.IssueDelegationReverted;
using TaskManager.Domain.Issues.Events.IssueMarkedAsActive;
using TaskManager.Domain.Issues.Events.IssueMovedToReview;
using TaskManager.Domain.Issues.Events.IssueReopened;
using TaskManager.Domain.Issues.Events.IssueResolved;
using TaskManager.Domain.Issues.Events.IssueReviewDeclined;
using TaskManager.Domain.Issues.Events.IssueReviewWithdrawn;
using TaskManager.Domain.Issues.Events.WorkgroupAttachedToIssue;
using TaskManager.Domain.Issues.Events.WorkgroupDetachedFromIssue;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.IssueNotifications;

/// <summary>
/// One instance is bound at creation to one issue and one owner user; the owner's identity drives
/// nearly every decision below, through direct id comparisons and through DismissalActions.
/// </summary>
public sealed class IssueNotifications : EventSourcedEntity<IssueNotifications>, IAggregateRoot
{
    /// <summary>
    /// Shared zero-length array. Handlers pass it when they create nothing, or as the not-seen list
    /// when new notifications must not be added there.
    /// </summary>
    private static readonly IssueNotification[] Empty = [];
    /// <summary>
    /// One dismisser instance is shared by every aggregate. Handlers give it the current
    /// dictionary, a DismissalAction telling whether the owner caused the change, and optionally
    /// candidate ids and a list of notification types, and use the ids it returns as the removals.
    /// </summary>
    private static readonly IssueNotificationsDismisser NotificationsDismisser = new();
    /// <summary>
    /// Splits a type name such as DueDateSetV1 into the short name DueDateSet and the version 1.
    /// The pattern is case-sensitive and anchored only at the start, so the lazy group stops at the
    /// first uppercase V that is followed by digits.
    /// </summary>
    private static readonly Regex _eventNameRegex = new("^(?<eventName>.+?)V(?<eventVersion>\\d+)", RegexOptions.Compiled);

    /// <summary>
    /// Locks already released or replaced. Unlock checks this set so that repeating an unlock with
    /// an old lock, once nothing is locked, returns quietly instead of throwing.
    /// </summary>
    private HashSet<ProjectIssueLock> _alreadyDisposedLocks = [];
    /// <summary>
    /// Counter behind notification ids. Only NotificationIdGeneratedV1 advances it, so replaying
    /// the stream restores it and ids stay unique within the aggregate; zero means no id has been
    /// handed out yet.
    /// </summary>
    private int _recentNotificationId;
    /// <summary>
    /// Change ids already handled by ProcessEvents. The creation event and the archive event are
    /// the handlers that fill it, hence the null-forgiving uses elsewhere.
    /// </summary>
    private HashSet<string>? _processedIssueChanges;
    /// <summary>
    /// Notifications currently present, keyed by their generated id, in either the Active or the
    /// Hidden state.
    /// </summary>
    private Dictionary<Id<IssueNotification>, IssueNotification> _currentNotifications = [];
    /// <summary>
    /// Ids not yet seen by the owner, kept in the order they were added. UpdateLastSeenNotification
    /// depends on that order to clear a prefix.
    /// </summary>
    private List<Id<IssueNotification>> _notSeenNotifications = [];

    public override Id<IssueNotifications> Id { get; protected set; }
    public Id<Issue> IssueId { get; private set; }
    private Id<Domain.Users.User> OwnerUserId { get; set; }
    private ProjectIssueLock? ProjectLock { get; set; }
    /// <summary>
    /// Lock presence is derived from ProjectLock having a value, so there is no separate flag to
    /// keep in sync.
    /// </summary>
    private bool IsLocked => ProjectLock.HasValue;
    
    /// <summary>
    /// True once any notification id has been generated. SetInitialNotifications with an empty list
    /// generates none, so the aggregate stays uninitialized and can be seeded again.
    /// </summary>
    public bool IsInitialized => _recentNotificationId > 0;

    internal IReadOnlyDictionary<Id<IssueNotification>, IssueNotification> CurrentNotifications => _currentNotifications;
    internal IReadOnlyCollection<Id<IssueNotification>> NotSeenNotifications => _notSeenNotifications;

    /// <summary>
    /// Factory for a new aggregate. The private constructor records the creation event, so the
    /// returned instance already holds its id, issue, owner and the provider's current project
    /// lock.
    /// </summary>
    public static IssueNotifications Create(Id<IssueNotifications> id, Id<Issue> issueId,
        Id<Domain.Users.User> userId, IProvideIssueLockInfo @lock)
    {
        return new IssueNotifications(id, issueId, userId, @lock);
    }

    private IssueNotifications(Id<IssueNotifications> id, Id<Issue> issueId,
        Id<Domain.Users.User> ownerUserId, IProvideIssueLockInfo @lock)
    {
        Assert.True<ArgumentRequired>(@lock != null, nameof(@lock));

        // Only the provider's lock value is stored. Recording creation as an event means that
        // replaying the stream reaches the same starting state through
        // When(IssueNotificationsCreatedV3).
        Apply(new IssueNotificationsCreatedV3(
            id, issueId, ownerUserId, @lock?.ProjectLock));
    }

    #region State mutators: applying events

    /// <summary>
    /// Rebuild constructor: it takes a stored event stream and its version and hands both to the
    /// base class.
    /// </summary>
    public IssueNotifications(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    private void When(IssueNotificationsCreatedV3 issueNotificationsCreated)
    {
        Id = issueNotificationsCreated.Id;
        IssueId = issueNotificationsCreated.IssueId;
        OwnerUserId = issueNotificationsCreated.OwnerUserId;
        ProjectLock = issueNotificationsCreated.Lock;
        
        // Creating the processed-change set here lets ProcessEvents run right after creation
        // without a null set.
        _processedIssueChanges = [];
    }

    private void When(IssueNotificationsManagementModeChangedV1 c)
    {
    }

    /// <summary>
    /// Builds the next id from the aggregate id value, a colon and the incremented counter: with
    /// counter 4 the suffix is :5. The counter moves only when the event is applied, so two calls
    /// in a row give :5 and then :6. The id event is therefore in the stream before the
    /// notification that uses it.
    /// </summary>
    private Id<IssueNotification> GenerateNotificationId()
    {
        int newNotificationId = _recentNotificationId + 1;
        Id<IssueNotification> notificationId = new Id<IssueNotification>($"{Id.Value}:{newNotificationId}");
        
        Apply(new NotificationIdGeneratedV1(Id, newNotificationId));

        return notificationId;
    }
    
    private void When(NotificationIdGeneratedV1 notificationIdGenerated)
    {
        _recentNotificationId = notificationIdGenerated.NotificationId;
    }

    #endregion

    #region Business methods to change notifications

    /// <summary>
    /// Seeds the aggregate with one notification per requested type, in the given order, each with
    /// its own sequential id. The assertion refuses a second seeding once any id exists.
    /// </summary>
    public void SetInitialNotifications(IReadOnlyList<IssueNotificationType> types)
    {
        Assert.False<InvalidOperation>(IsInitialized, "Issue notifications already initialized");

        List<IssueNotification> newNotification = new List<IssueNotification>(types.Count);
        foreach (var type in types)
        {
            newNotification.Add(CreateNotification(type));
        }

        // The dismisser is still consulted, with an own action. Any ids it returns are removed by
        // the same change events that add the seeded notifications.
        DismissedNotificationsIds notificationIdsToDismiss = NotificationsDismisser.SelectNotificationsToDismiss(_currentNotifications, DismissalActions.OwnAction);
        ApplyNotifications(newNotification, notificationIdsToDismiss);
    }

    /// <summary>
    /// Creates new notifications based on issue state (issue and assignee invitation) for incoming events.
    /// </summary>
    /// <param name="events"></param>
    /// <param name="issue"></param>
    /// <param name="assigneeInvitation"></param>
    /// <param name="lifecycle">Owner's lifecycle</param>
    /// <param name="workgroup"></param>
    public void ProcessEvents(
        IReadOnlyCollection<IEvent> events,
        IIssue issue,
        IIssueAssigneeInvitation? assigneeInvitation,
        IIssueLifecycle? lifecycle,
        IWorkgroup? workgroup)
    {
        // Events are handled one at a time in the given order. State changed by one handler, such
        // as new notifications or lock state, is visible to the handlers that follow.
        foreach (var domainEvent in events)
        {
            // The version suffix is dropped from the change id, so a re-delivered event is
            // recognised as the same change even if it arrives as another version of the same
            // event type.
            string changeId = BuildChangeId(domainEvent);
            // A change already processed skips both its handler and the processed marker, so
            // redelivering it is a no-op.
            if (_processedIssueChanges!.Contains(changeId))
            {
                continue;
            }

            // Unlisted event types fall through without effect but are still marked as processed
            // below. Several event types share one handler, and each handler decides from the
            // owner's role whether to create or dismiss anything.
            switch (domainEvent)
            {
                // Setting and removing a due date share a handler that acts only when the
                // collaborator on the event is the owner.
                case DueDateSetV1 s:
                    DueDateChanged(s, s.CollaboratorId);
                    break;
                case DueDateRemovedV1 s:
                    DueDateChanged(s, s.CollaboratorId);
                    break;
                // All four lifecycle stage moves are handled alike. The owner's lifecycle object,
                // not the event, decides whether anything happens.
                case IssueLifecycles.IssueMovedToTodayStage.IssueMovedToTodayStageV2 e1:
                    IssueLifecycleChangedByUser(lifecycle);
                    break;
                case IssueLifecycles.IssueMovedToTomorrowStage.IssueMovedToTomorrowStageV2 e2:
                    IssueLifecycleChangedByUser(lifecycle);
                    break;
                case IssueLifecycles.IssueMovedToSoonStage.IssueMovedToSoonStageV2 e3:
                    IssueLifecycleChangedByUser(lifecycle);
                    break;
                case IssueLifecycles.IssueMovedToAnytimeStage.IssueMovedToAnytimeStageV2 e4:
                    IssueLifecycleChangedByUser(lifecycle);
                    break;
                case IssueReceivedNotificationActivatedV1 e:
                    // The handler returns early when the event's assignee is not the owner and
                    // when the invitation is null.
                    IssueReceivedNotificationActivated(assigneeInvitation!, e);
                    break;
                case DesignatedAcceptorClearedV1 e:
                    InvitationDesignatedAcceptorCleared(e);
                    break;
                case IssueAssigneeInvitationAcceptedV1 e:
                    AssigneeInvitationAccepted(issue, lifecycle, e);
                    break;
                case IssueAssigneeInvitationRejectedV1 e:
                    AssigneeInvitationRejected(issue, e);
                    break;
                case IssueAssigneeInvitationAttachedV4 e:
                    AssigneeInvitationAttached(issue, assigneeInvitation!, workgroup, e);
                    break;
                case IssueAssigneeInvitationDetachedV2 e:
                    AssigneeInvitationDetached(e);
                    break;
                case IssueBecameAvailableV1 e:
                    // The issue and the invitation decide whether an Available notification is
                    // created; the event itself supplies only the dismissal action.
                    IssueBecameAvailable(issue, assigneeInvitation!, e);
                    break;
                case IssueDelegationRevertedV2 e:
                    // Reverting a delegation only removes notifications and adds nothing, to
                    // either list.
                    DismissNotificationsAfterDelegationReverted(e);
                    break;
                case DelaySetV1 e:
                    IssueDelaySet(e);
                    break;
                case DelayRemovedV1 e:
                    IssueDelayRemoved(e);
                    break;
                case IssueActivatedAfterDelayV1 e:
                    ActivatedAfterDelay(e, issue);
                    break;
                case IssueCycleSetV2 e:
                    CycleSet(e, issue);
                    break;
                case IssueCycleRemovedV3 e:
                    CycleRemoved(e, issue);
                    break;
                // Only the issue state matters for a repeat; the event's fields are not read.
                case Issues.Events.IssueRepeated.IssueRepeatedV3 e:
                    Repeated(issue);
                    break;
                case IssueReopenedV1 e:
                    Reopened(e.CollaboratorId, issue, e);
                    break;
                case IssueMovedToReviewV2 e:
                    MovedToReview(issue, e);
                    break;
                case IssueReviewDeclinedV1 e:
                    ReviewDeclined(issue, e);
                    break;
                case IssueReviewWithdrawnV1 e:
                    ReviewWithdrawn(issue, e);
                    break;
                case IssueResolvedV4 e:
                    Resolved(issue, e);
                    break;
                case IssueHelpRequestedV2 e:
                    HelpRequested(issue, e);
                    break;
                case IssueHelpRequestCancelledV3 e:
                    // Cancelling one help request and resetting all help requests share a handler,
                    // so both run the same dismissal.
                    HelpRequestWithdrawn(e, issue);
                    break;
                case IssueHelpRequestsResetV1 e:
                    HelpRequestWithdrawn(e, issue);
                    break;
                case IssueHelpProvidedV2 e:
                    HelpProvided(issue, e);
                    break;
                case CommentCreatedV6 e:
                    // The invitation may be null here; the handler uses it only in a null-tolerant
                    // role check.
                    CommentAdded(e, issue, assigneeInvitation);
                    break;
                case CommentRemovedV1 e:
                    CommentRemoved(e);
                    break;
                case IssueMarkedAsActiveV4 e:
                    DismissNotificationsAfterMarkedAsActive(e, lifecycle);
                    break;
                case IssueAssigneeAcceptedV2 e:
                    // Accepting as assignee runs the same dismissal path as accepting an
                    // invitation.
                    AssigneeInvitationAccepted(issue, lifecycle, e);
                    break;
                case IssueUserPingedV2 userPingedNotification:
                    IssueUserPinged(userPingedNotification);
                    break;
                case CommentReactionAddedV1 commentReactionAdded:
                    CommentReactionAdded(commentReactionAdded);
                    break;
                case CommentReactionRemovedV1 commentReactionRemoved:
                    CommentReactionRemoved(commentReactionRemoved);
                    break;
                case WorkgroupAttachedToIssueV1 workgroupAttached:
                    // Attaching and detaching a workgroup are handled alike, keyed on the
                    // requester id carried by the event.
                    WorkgroupChanged(issue, workgroupAttached.RequesterId);
                    break;
                case WorkgroupDetachedFromIssueV1 workgroupDetached:
                    WorkgroupChanged(issue, workgroupDetached.RequesterId);
                    break;
            }

            // The marker is recorded after the handler, so the handler's events come before it in
            // the stream. It is recorded even for unmatched event types, which are then skipped on
            // redelivery too.
            Apply(new IssueNotificationsChangingEventProcessedV2(Id, changeId));
        }
    }

    /// <summary>
    /// Acts only when the owner made the workgroup change. It creates nothing and passes a fixed
    /// list of types to the dismisser with an own action.
    /// </summary>
    private void WorkgroupChanged(IIssue issue, Id<Domain.Users.User> editorId)
    {
        if (editorId != OwnerUserId)
        {
            return;
        }

        List<IssueNotification> newNotifications = [];
        DismissedNotificationsIds notificationsIdsToDismiss =
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications,
                DismissalActions.OwnAction,
                IssueNotificationType.Draft,
                IssueNotificationType.MailStarred,
                IssueNotificationType.SlackIssue,
                IssueNotificationType.Available,
                IssueNotificationType.CommentReceived,
                IssueNotificationType.CommentReactionAdded,
                IssueNotificationType.ManualPingReceived,
                IssueNotificationType.ActivatedAfterDelay,
                IssueNotificationType.QuickAdd,
                IssueNotificationType.UserSetAsRequester);

        ApplyNotifications(newNotifications, notificationsIdsToDismiss);
    }

    /// <summary>
    /// For example, IssueHelpProvidedV2 gives the key IssueHelpProvided.&lt;event
    /// id&gt;.&lt;correlation id&gt;. In IssueReviewDeclinedV1 the lowercase v of Review is passed
    /// over because the pattern is case-sensitive. A type name that has no uppercase V followed by
    /// digits is used whole.
    /// </summary>
    private string BuildChangeId(IEvent domainEvent)
    {
        string eventName = domainEvent.GetType().Name;
        Match match = _eventNameRegex.Match(eventName);
        string eventShortName = match.Success
            ? match.Groups["eventName"].Value
            : eventName;
        return $"{eventShortName}.{domainEvent.EventId}.{domainEvent.CorrelationId}";
    }

    private void When(IssueNotificationsChangingEventProcessedV2 issueProcessed)
    {
        _processedIssueChanges!.Add(issueProcessed.ChangeId);
    }

    /// <summary>
    /// Places a project lock and hides every current notification. Applying the same lock again
    /// returns without events. A different lock while one is held fails the assertion, so swapping
    /// locks goes through RefreshIssueLockState.
    /// </summary>
    public void Lock(Id<Domain.Users.User> editorId, ProjectIssueLock projectIssueLock)
    {
        if (ProjectLock == projectIssueLock)
        {
            // the same lock can be applied multiple times
            return;
        }

        Assert.False<InvalidOperation>(IsLocked, $"Lock {ProjectLock} already applied, cannot apply lock {projectIssueLock} on IssueNotifications for {Id}");

        Apply(new IssueNotificationsLockedV1(Id, IssueId, editorId, projectIssueLock));
        // The keys are read after the lock event, which hides the notifications already present.
        // CreateNotification makes later ones hidden because IsLocked is true from then on.
        Apply(new NotificationsStateChangedV1(Id, IssueId, _currentNotifications.Keys, IssueNotificationState.Hidden));
    }

    private void When(IssueNotificationsLockedV1 issueNotificationsLocked)
    {
        ProjectLock = issueNotificationsLocked.Lock;
    }

    /// <summary>
    /// Releases the lock and reactivates every current notification. When nothing is locked, a lock
    /// already released or replaced is ignored and any other lock throws. When locked, the given
    /// lock must equal the held one.
    /// </summary>
    public void Unlock(Id<Domain.Users.User> editorId, ProjectIssueLock projectIssueLock)
    {
        if (!IsLocked)
        {
            if (_alreadyDisposedLocks.Contains(projectIssueLock))
            {
                return;
            }

            throw new InvalidOperation($"No lock applied, cannot unlock {Id} using lock {projectIssueLock}");
        }

        Assert.True<InvalidOperation>(
            ProjectLock == projectIssueLock,
            $"Cannot unlock using lock {projectIssueLock}, lock {ProjectLock} was applied");

        Apply(new IssueNotificationsUnlockedV1(Id, IssueId, editorId, projectIssueLock));

        // This event covers every current key, including notifications that were created hidden
        // while the lock was held.
        Apply(new NotificationsStateChangedV1(Id, IssueId, _currentNotifications.Keys, IssueNotificationState.Active));
    }

    private void When(IssueNotificationsUnlockedV1 issueNotificationsUnlocked)
    {
        // Recording the released lock is what lets a repeated Unlock with that lock return
        // quietly.
        ProjectLock = null;
        _alreadyDisposedLocks.Add(issueNotificationsUnlocked.Lock);
    }

    /// <summary>
    /// Aligns this aggregate with the issue's lock. If both are locked with the same lock, nothing
    /// happens; if the locks differ, a replacement is recorded. If only this aggregate is locked,
    /// it unlocks; if only the issue is locked, it locks. issueLockedBy must have a value whenever
    /// a lock is being set or replaced, because Nullable.Value throws when empty.
    /// </summary>
    public void RefreshIssueLockState(ProjectIssueLock? issueProjectLock, Id<Domain.Users.User>? issueLockedBy)
    {
        var isLocked = issueProjectLock is not null;

        if (IsLocked)
        {
            if (isLocked)
            {
                if (ProjectLock == issueProjectLock)
                {
                    return;
                }
                
                // A replacement raises no state-change event, so notifications hidden under the
                // old lock stay hidden under the new one.
                Apply(new IssueNotificationsLockReplacedV1(Id, IssueId, issueLockedBy!.Value, ProjectLock!.Value, issueProjectLock!.Value));
            }
            else
            {
                // The owner's id is recorded as the editor of the unlock, since the issue no
                // longer reports a lock.
                Unlock(OwnerUserId, ProjectLock!.Value);   
            }
        }
        else if (isLocked)
        {
            // Goes through Lock, so the same hide-all step and assertions apply as for a direct
            // lock.
            Lock(issueLockedBy!.Value, issueProjectLock!.Value);
        }
    }

    private void When(IssueNotificationsLockReplacedV1 lockReplaced)
    {
        ProjectLock = lockReplaced.CurrentLock;
        // Adding the old lock to the disposed set lets a late Unlock with it return quietly once
        // the aggregate is unlocked. While the new lock is held, such an Unlock still fails the
        // lock-match assertion.
        _alreadyDisposedLocks.Add(lockReplaced.PreviousLock);
    }

    /// <summary>
    /// Issues created by starring mail, from Slack or through quick add each add one notification
    /// of the matching type. The whole current dictionary goes to SelectAll, so the new
    /// notification and the removals arrive in one change event.
    /// </summary>
    public void IssueCreatedByStarringMailMessage()
    {
        List<IssueNotification> newNotifications = [CreateNotification(IssueNotificationType.MailStarred)];
        DismissedNotificationsIds notificationIdsToDismiss = NotificationsDismisser.SelectAll(_currentNotifications);
        ApplyNotifications(newNotifications, notificationIdsToDismiss);
    }

    public void IssueCreatedFromSlack()
    {
        List<IssueNotification> newNotifications = [CreateNotification(IssueNotificationType.SlackIssue)];
        DismissedNotificationsIds notificationIdsToDismiss = NotificationsDismisser.SelectAll(_currentNotifications);
        ApplyNotifications(newNotifications, notificationIdsToDismiss);
    }

    public void IssueCreatedFromQuickAdd()
    {
        List<IssueNotification> newNotifications = [CreateNotification(IssueNotificationType.QuickAdd)];
        DismissedNotificationsIds notificationIdsToDismiss = NotificationsDismisser.SelectAll(_currentNotifications);
        ApplyNotifications(newNotifications, notificationIdsToDismiss);
    }

    /// <summary>
    /// The notification records who added the owner as a watcher. The dismisser runs with an
    /// external action and no type list.
    /// </summary>
    public void UserAddedAsWatcher(Id<Domain.Users.User> editorUserId)
    {
        List<IssueNotification> newNotifications =
            [CreateNotification(IssueNotificationType.UserAddedAsWatcher, UserAddedAsWatcherData.Build(editorUserId))];

        DismissedNotificationsIds notificationIdsToDismiss = NotificationsDismisser.SelectNotificationsToDismiss(
            _currentNotifications,
            DismissalActions.ExternalAction);

        ApplyNotifications(newNotifications, notificationIdsToDismiss);
    }

    /// <summary>
    /// Creates nothing; only the watcher type is passed to the dismisser, evaluated as an external
    /// action.
    /// </summary>
    public void UserRemovedAsWatcher()
    {
        List<IssueNotification> newNotifications = [];
        DismissedNotificationsIds notificationIdsToDismiss = NotificationsDismisser.SelectNotificationsToDismiss(
            _currentNotifications,
            DismissalActions.ExternalAction,
            IssueNotificationType.UserAddedAsWatcher);

        ApplyNotifications(newNotifications, notificationIdsToDismiss);
    }
    
    /// <summary>
    /// Captures the whole state in one event, including UnmutatedVersion from the base class.
    /// ToList copies the collections, so the event holds its own lists rather than the live ones.
    /// </summary>
    public void Archive()
    {
        Apply(new IssueNotificationsArchivedV3(Id, UnmutatedVersion, IssueId, OwnerUserId, ProjectLock,
            _alreadyDisposedLocks.ToList(), _recentNotificationId,
            _currentNotifications.Values.ToList(), _notSeenNotifications.ToList(), _processedIssueChanges!.ToList()));
    }
    
    /// <summary>
    /// Sets every field from the archive payload and builds fresh collections, so the state after
    /// this event does not rely on anything applied before it.
    /// </summary>
    private void When(IssueNotificationsArchivedV3 issueNotificationsArchived)
    {
        Id = issueNotificationsArchived.Id;
        IssueId = issueNotificationsArchived.IssueId;
        OwnerUserId = issueNotificationsArchived.OwnerUserId;
        ProjectLock = issueNotificationsArchived.ProjectLock;
        _alreadyDisposedLocks = [..issueNotificationsArchived.AlreadyDisposedLocks];
        _recentNotificationId = issueNotificationsArchived.RecentNotificationId;
        // Notifications are keyed again by their own ids when the dictionary is rebuilt.
        _currentNotifications = issueNotificationsArchived.CurrentNotifications.ToDictionary(x => x.Id);
        _notSeenNotifications = [..issueNotificationsArchived.NotSeenNotifications];
        _processedIssueChanges = [..issueNotificationsArchived.ProcessedIssueChanges];
    }

    /// <summary>
    /// Two-list form: every new notification also enters the not-seen list.
    /// </summary>
    private void ApplyNotifications(List<IssueNotification> newNotifications,
        DismissedNotificationsIds notificationIdsToDismiss)
    {
        ApplyNotifications(newNotifications, newNotifications, notificationIdsToDismiss);
    }

    /// <summary>
    /// Raises at most two events. NotificationsChangedV1 is raised when something is added or a
    /// current id is among those to dismiss; NotSeenNotificationsChangedV1 uses the same test
    /// against the not-seen list. Dismissed ids still leave the not-seen list when
    /// newNotSeenNotifications is empty, which is how callers that pass Empty add to the current
    /// set only.
    /// </summary>
    private void ApplyNotifications(
        IReadOnlyCollection<IssueNotification> newNotifications,
        IReadOnlyCollection<IssueNotification> newNotSeenNotifications,
        DismissedNotificationsIds notificationIdsToDismiss)
    {
        // For example, with nothing new and a dismissal set holding only ids absent from the
        // dictionary, no event is raised; if one of those ids is current, the change event is
        // raised.
        if (newNotifications.Any() || _currentNotifications.Keys.Any(notificationIdsToDismiss.Contains))
        {
            Apply(new NotificationsChangedV1(Id, IssueId, newNotifications, notificationIdsToDismiss));
        }

        if (newNotSeenNotifications.Any() || _notSeenNotifications.Any(notificationIdsToDismiss.Contains))
        {
            Apply(new NotSeenNotificationsChangedV1(Id, IssueId, newNotSeenNotifications, notificationIdsToDismiss));
        }
    }

    /// <summary>
    /// Additions run before removals. Dictionary.Add throws on a repeated key, which the
    /// counter-based ids do not produce.
    /// </summary>
    private void When(NotificationsChangedV1 notificationsChanged)
    {
        foreach (IssueNotification notification in notificationsChanged.NewNotifications)
        {
            _currentNotifications.Add(notification.Id, notification);
        }

        foreach (Id<IssueNotification> removedId in notificationsChanged.RemovedNotificationsIds)
        {
            _currentNotifications.Remove(removedId);
        }
    }

    /// <summary>
    /// List.Remove drops the first matching id only, and an id that is absent is simply skipped.
    /// </summary>
    private void When(NotSeenNotificationsChangedV1 notSeenNotificationsChanged)
    {
        foreach (IssueNotification notification in notSeenNotificationsChanged.NewNotifications)
        {
            _notSeenNotifications.Add(notification.Id);
        }

        foreach (Id<IssueNotification> removedId in notSeenNotificationsChanged.RemovedNotifications)
        {
            _notSeenNotifications.Remove(removedId);
        }
    }

    /// <summary>
    /// Changes each listed notification's state in place. A target state other than Active or
    /// Hidden changes nothing.
    /// </summary>
    private void When(NotificationsStateChangedV1 notificationsStateChanged)
    {
        foreach (var notificationId in notificationsStateChanged.NotificationsIds)
        {
            switch (notificationsStateChanged.TargetState)
            {
                case IssueNotificationState.Active:
                    _currentNotifications[notificationId]?.Activate();
                    break;
                case IssueNotificationState.Hidden:
                    _currentNotifications[notificationId]?.Hide();
                    break;
            }
        }
    }

    /// <summary>
    /// Marks the given notification and every id before it in the not-seen order as seen. With
    /// not-seen ids [a, b, c] and b passed in, position is 1, GetRange(0, 2) yields [a, b] and [c]
    /// remains. An id that is not in the list changes nothing.
    /// </summary>
    public void UpdateLastSeenNotification(Id<IssueNotification> notificationId)
    {
        int position = _notSeenNotifications.IndexOf(notificationId);
        if (position < 0)
        {
            return;
        }

        List<Id<IssueNotification>> idsToDismiss = _notSeenNotifications.GetRange(0, position + 1);
        Apply(new NotSeenNotificationsChangedV1(Id, IssueId, null, idsToDismiss));
        // Checked after the change event, so it sees the shortened list. The cleared event is
        // raised only when the last not-seen id has gone.
        if (!_notSeenNotifications.Any())
        {
            Apply(new NotSeenNotificationsClearedV1(Id, IssueId));
        }
    }

    public void When(NotSeenNotificationsClearedV1 @event)
    {
        
    }

    /// <summary>
    /// Dismisses by id as the owner's own action. Ids that are not current are filtered out before
    /// the dismisser sees them.
    /// </summary>
    public void DismissNotifications(IReadOnlyCollection<Id<IssueNotification>> notificationsIds)
    {
        DismissNotifications(notificationsIds, DismissalActions.OwnAction);
    }

    /// <summary>
    /// Selects the ids of current notifications whose type is in the given list. The query runs
    /// lazily, when the private overload enumerates it.
    /// </summary>
    public void DismissNotifications(IReadOnlyCollection<IssueNotificationType> notificationsTypes)
    {
        IEnumerable<Id<IssueNotification>> selectedNotificationIds = _currentNotifications
            .Where(x => notificationsTypes.Contains(x.Value.Type))
            .Select(x => x.Key);

        DismissNotifications(selectedNotificationIds, DismissalActions.OwnAction);
    }

    /// <summary>
    /// Single-id form used when a comment or reaction is removed, so it carries the dismissal
    /// action of the triggering event rather than an own action.
    /// </summary>
    private void DismissNotification(Id<IssueNotification> notificationId, DismissalAction dismissalAction)
    {
        DismissNotifications([notificationId], dismissalAction);
    }

    /// <summary>
    /// Never creates anything, and passes Empty for the not-seen list, so it can only remove.
    /// Candidates are narrowed to ids present in the current dictionary, and the ManualPingReceived
    /// type goes to the dismisser alongside them.
    /// </summary>
    private void DismissNotifications(IEnumerable<Id<IssueNotification>> notificationsIds, DismissalAction dismissalAction)
    {
        List<IssueNotification> newNotifications = [];
        IssueNotificationType[] excludedTypes =
        [
            IssueNotificationType.ManualPingReceived
        ];

        List<Id<IssueNotification>> candidates = [];
        foreach (Id<IssueNotification> candidateId in notificationsIds)
        {
            if (_currentNotifications.ContainsKey(candidateId))
            {
                candidates.Add(candidateId);
            }
        }
        
        ApplyNotifications(newNotifications, Empty,
            NotificationsDismisser.SelectNotificationsToDismiss(_currentNotifications, dismissalAction, candidates, excludedTypes.ToArray()));
    }

    /// <summary>
    /// Creates nothing. The whole current dictionary goes to SelectAll; the two-list form also
    /// applies the resulting ids to the not-seen list.
    /// </summary>
    public void DismissAllNotifications()
    {
        List<IssueNotification> newNotifications = [];

        ApplyNotifications(newNotifications, NotificationsDismisser.SelectAll(_currentNotifications));
    }

    private void When(NotificationsDismissedByRemovingIssueFromNtV1 @event)
    {
    }

    /// <summary>
    /// Acts only on due-date edits made by the owner. The own or external action is still derived
    /// from the event's correlation creator, which is read separately from editorId.
    /// </summary>
    private void DueDateChanged(IEvent @event, Id<Domain.Users.User> editorId)
    {
        if (editorId != OwnerUserId)
        {
            return;
        }

        List<IssueNotification> newNotifications = [];
        IssueNotificationType[] excludedTypes =
        [
            IssueNotificationType.Draft,
            IssueNotificationType.MailStarred,
            IssueNotificationType.SlackIssue,
            IssueNotificationType.ManualPingReceived,
            //+own activity+
            IssueNotificationType.CommentReceived,
            IssueNotificationType.CommentReactionAdded,
            //+issue movements+
            IssueNotificationType.ActivatedAfterDelay,
            IssueNotificationType.AssigneeInvitationRejected,
            IssueNotificationType.CycleOccurred,
            IssueNotificationType.Reopened,
            IssueNotificationType.MovedToReview,
            IssueNotificationType.ReviewDeclined,
            IssueNotificationType.Available,
            IssueNotificationType.QuickAdd
        ];

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(@event, OwnerUserId), excludedTypes));
    }

    /// <summary>
    /// Dismisses notifications when the owner moves an issue through the lifecycle stages. If @lifecycle is null or
    /// has no stage, then the method does nothing.
    /// </summary>
    /// <param name="lifecycle"></param>
    private void IssueLifecycleChangedByUser(IIssueLifecycle? lifecycle)
    {
        if (lifecycle is null || lifecycle.Stage == IssueLifecycleStage.None)
        {
            return;
        }

        List<IssueNotification> newNotifications = [];
        IssueNotificationType[] excludedType =
        [
            IssueNotificationType.Draft,
            IssueNotificationType.MailStarred,
            IssueNotificationType.SlackIssue,
            //+own activity+
            IssueNotificationType.CommentReceived,
            IssueNotificationType.CommentReactionAdded,
            IssueNotificationType.ManualPingReceived,
            //+issue movements+
            IssueNotificationType.ActivatedAfterDelay,
            IssueNotificationType.AssigneeInvitationRejected,
            IssueNotificationType.CycleOccurred,
            IssueNotificationType.Reopened,
            IssueNotificationType.MovedToReview,
            IssueNotificationType.ReviewDeclined,
            IssueNotificationType.Available,
            IssueNotificationType.Resolved,
            IssueNotificationType.QuickAdd
        ];

        // Always treated as the owner's own action; the events' creator is not consulted on this
        // path.
        DismissedNotificationsIds notificationIdsToDismiss =
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.OwnAction, excludedType);
        ApplyNotifications(newNotifications, notificationIdsToDismiss);
    }

    /// <summary>
    /// Creates an Available notification only for an owner who is the assignee when no assignee
    /// invitation exists. The dismisser runs in every case, with the action derived from the event.
    /// </summary>
    private void IssueBecameAvailable(IIssue issue, IIssueAssigneeInvitation? invitation,
        IssueBecameAvailableV1 issueBecameAvailableV1)
    {
        List<IssueNotification> newNotifications = [];

        if (IsOwnerIssueAssignee(issue) && invitation is null)
        {
            newNotifications.Add(CreateNotification(IssueNotificationType.Available));
        }

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications,
                DismissalActions.Build(issueBecameAvailableV1, OwnerUserId),
                IssueNotificationType.Draft,
                IssueNotificationType.MailStarred,
                IssueNotificationType.SlackIssue,
                IssueNotificationType.HelpProvided,
                IssueNotificationType.QuickAdd));
    }

    /// <summary>
    /// Only the invited assignee is notified, with the inviter's id in the data. The whole current
    /// dictionary goes to SelectAll, so the invitation notification arrives together with the
    /// removal of whatever SelectAll returns.
    /// </summary>
    private void IssueReceivedNotificationActivated(IIssueAssigneeInvitation invitation,
        IssueReceivedNotificationActivatedV1 receivedNotificationActivated)
    {
        if (receivedNotificationActivated.AssigneeId != OwnerUserId)
        {
            return;
        }

        if (invitation is null)
        {
            return;
        }

        List<IssueNotification> newNotifications = [];

        newNotifications.Add(CreateNotification(IssueNotificationType.AssigneeInvitationReceived,
            AssigneeInvitationReceivedData.Build(invitation.InviterId)));

        ApplyNotifications(newNotifications, NotificationsDismisser.SelectAll(_currentNotifications));
    }

    /// <summary>
    /// Creates nothing. When the owner is the inviter, the whole current dictionary goes to
    /// SelectAll; otherwise the dismisser gets only the event-derived action and no type list.
    /// </summary>
    private void AssigneeInvitationAttached(IIssue issue, IIssueAssigneeInvitation invitation, IWorkgroup? workgroup,
        IssueAssigneeInvitationAttachedV4 invitationAttached)
    {
        List<IssueNotification> newNotifications = [];
        DismissedNotificationsIds notificationIdsToDismiss;
        if (invitationAttached.InviterUserId == OwnerUserId)
        {
            notificationIdsToDismiss = NotificationsDismisser.SelectAll(_currentNotifications);
        }
        else
        {
            notificationIdsToDismiss =
                NotificationsDismisser.SelectNotificationsToDismiss(
                    _currentNotifications, DismissalActions.Build(invitationAttached, OwnerUserId));
        }

        ApplyNotifications(newNotifications, notificationIdsToDismiss);
    }

    private void InvitationDesignatedAcceptorCleared(DesignatedAcceptorClearedV1 designatedAcceptorCleared)
    {
        List<IssueNotification> newNotifications = [];

        // The type list stays empty unless the owner is the designated acceptor being cleared.
        List<IssueNotificationType> excluded = [];
        if (OwnerUserId == designatedAcceptorCleared.DesignatedAcceptorUserId)
        {
            // the owner is no longer the designated acceptor, so these notifications should be removed
            excluded.Add(IssueNotificationType.MailStarred);
            excluded.Add(IssueNotificationType.SlackIssue);
            excluded.Add(IssueNotificationType.AssigneeInvitationReceived);
            excluded.Add(IssueNotificationType.QuickAdd);
            excluded.Add(IssueNotificationType.UserAddedAsWatcher);
        }

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(_currentNotifications,
                DismissalActions.Build(designatedAcceptorCleared, OwnerUserId), excluded.ToArray()));
    }

    /// <summary>
    /// Shared by IssueAssigneeInvitationAcceptedV1 and IssueAssigneeAcceptedV2; only the
    /// correlation creator is read from the event.
    /// </summary>
    private void AssigneeInvitationAccepted(IIssue issue, IIssueLifecycle? lifecycle, IEvent @event)
    {
        List<IssueNotification> newNotifications = [];
        List<IssueNotificationType> excludedType =
        [
            IssueNotificationType.Available,
            IssueNotificationType.Reopened,
            IssueNotificationType.ActivatedAfterDelay,
            IssueNotificationType.AssigneeInvitationReceived,
            IssueNotificationType.UserAddedAsWatcher,
        ];

        // Both flags are true when the owner has no lifecycle or has one at the None stage, and
        // the issue has no delay.
        bool ownerIsNotInIssueLifecycle = lifecycle is null || lifecycle.Stage == IssueLifecycleStage.None;
        bool ownerIsNotInDelay = issue.Delay is null;
        if (IsOwnerIssueAssignee(issue) && ownerIsNotInIssueLifecycle && ownerIsNotInDelay)
        {
            // the assignee outside of any lifecycle stage and not delayed: comments and help notifications are
            // dismissed as well
            excludedType.Add(IssueNotificationType.CommentReceived);
            excludedType.Add(IssueNotificationType.HelpRequested);
            excludedType.Add(IssueNotificationType.HelpProvided);
        }

        // Nothing is created, and Empty keeps the not-seen list from gaining entries; dismissed
        // ids still leave it.
        ApplyNotifications(newNotifications, Empty,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(@event, OwnerUserId), excludedType.ToArray()));
    }

    /// <summary>
    /// Pings create nothing while the aggregate is locked. Otherwise only the pinged owner gets a
    /// notification that carries both the pinging and the pinged user ids, and dismissal is judged
    /// as an external action.
    /// </summary>
    private void IssueUserPinged(IssueUserPingedV2 userPinged)
    {
        if (IsLocked)
        {
            return;
        }

        if (userPinged.PingedUserId != OwnerUserId)
        {
            return;
        }

        List<IssueNotification> newNotifications = [
            CreateNotification(IssueNotificationType.ManualPingReceived, ManualPingReceivedData.Build(userPinged.PingingUserId, userPinged.PingedUserId))
        ];
        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.ExternalAction));
    }

    /// <summary>
    /// The requester is told of a rejection only when the issue has no workgroup, and the data
    /// names the assignee who rejected it. The invitation-received type goes to the dismisser in
    /// every case.
    /// </summary>
    private void AssigneeInvitationRejected(IIssue issue, IssueAssigneeInvitationRejectedV1 assigneeInvitationRejected)
    {
        List<IssueNotification> newNotifications = [];
        if (IsOwnerIssueRequester(issue))
        {
            if (!issue.WorkgroupId.HasValue)
            {
                newNotifications
                    .Add(CreateNotification(IssueNotificationType.AssigneeInvitationRejected,
                        AssigneeInvitationRejectedData.Build(assigneeInvitationRejected.AssigneeId)));
            }
        }

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(assigneeInvitationRejected, OwnerUserId),
                IssueNotificationType.AssigneeInvitationReceived));
    }

    /// <summary>
    /// Creates nothing; a fixed type list and the event-derived action go to the dismisser.
    /// </summary>
    private void AssigneeInvitationDetached(IssueAssigneeInvitationDetachedV2 assigneeInvitationDetached)
    {
        List<IssueNotification> newNotifications = [];

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(assigneeInvitationDetached, OwnerUserId),
                IssueNotificationType.AssigneeInvitationReceived,
                IssueNotificationType.MailStarred,
                IssueNotificationType.SlackIssue,
                IssueNotificationType.AssigneeInvitationRejected,
                IssueNotificationType.ManualPingReceived,
                IssueNotificationType.CommentReceived,
                IssueNotificationType.CommentReactionAdded,
                IssueNotificationType.QuickAdd));
    }

    /// <summary>
    /// Removes only: Empty is passed for both lists, so neither gains entries.
    /// </summary>
    private void DismissNotificationsAfterDelegationReverted(IssueDelegationRevertedV2 delegationReverted)
    {
        ApplyNotifications(Empty, Empty,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(delegationReverted, OwnerUserId),
                IssueNotificationType.CommentReceived,
                IssueNotificationType.MailStarred,
                IssueNotificationType.SlackIssue,
                IssueNotificationType.ManualPingReceived,
                IssueNotificationType.HelpRequested,
                IssueNotificationType.HelpProvided,
                IssueNotificationType.MovedToReview,
                IssueNotificationType.ReviewDeclined,
                IssueNotificationType.Resolved,
                IssueNotificationType.CommentReactionAdded,
                IssueNotificationType.Reopened,
                IssueNotificationType.QuickAdd,
                IssueNotificationType.UserSetAsRequester));
    }

    /// <summary>
    /// Delay changes count only when the owner made them; setting and removing a delay then share
    /// one dismissal path.
    /// </summary>
    private void IssueDelaySet(DelaySetV1 delaySet)
    {
        if (delaySet.CollaboratorId != OwnerUserId)
        {
            return;
        }

        DismissNotificationsAfterIssueDelayChanged(delaySet);
    }

    private void IssueDelayRemoved(DelayRemovedV1 delayRemoved)
    {
        if (delayRemoved.CollaboratorId != OwnerUserId)
        {
            return;
        }

        DismissNotificationsAfterIssueDelayChanged(delayRemoved);
    }

    /// <summary>
    /// Uses the same type list as DueDateChanged and the action derived from the event.
    /// </summary>
    private void DismissNotificationsAfterIssueDelayChanged(IEvent @event)
    {
        List<IssueNotification> newNotifications = [];
        IssueNotificationType[] excludedType = [
            IssueNotificationType.Draft,
            IssueNotificationType.MailStarred,
            IssueNotificationType.SlackIssue,
            //own activity
            IssueNotificationType.CommentReceived,
            IssueNotificationType.CommentReactionAdded,
            IssueNotificationType.ManualPingReceived,
            //issue movements
            IssueNotificationType.ActivatedAfterDelay,
            IssueNotificationType.AssigneeInvitationRejected,
            IssueNotificationType.CycleOccurred,
            IssueNotificationType.Reopened,
            IssueNotificationType.MovedToReview,
            IssueNotificationType.ReviewDeclined,
            IssueNotificationType.Available,
            IssueNotificationType.QuickAdd
        ];

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(@event, OwnerUserId), excludedType));
    }

    /// <summary>
    /// Requires the owner to be both the editor and the assignee. The notification is created and
    /// dismissal is judged as an external action, with a type list that holds the ping and reaction
    /// types when the owner is the assignee.
    /// </summary>
    private void ActivatedAfterDelay(IssueActivatedAfterDelayV1 issueActivatedAfterDelay, IIssue issue)
    {
        if (issueActivatedAfterDelay.EditorId != OwnerUserId || issue.AssigneeId != OwnerUserId)
        {
            return;
        }

        List<IssueNotification> newNotifications = [CreateNotification(IssueNotificationType.ActivatedAfterDelay)];
        List<IssueNotificationType> excluded = [];
        if (IsOwnerIssueAssignee(issue))
        {
            excluded.Add(IssueNotificationType.ManualPingReceived);
            excluded.Add(IssueNotificationType.CommentReactionAdded);
        }
            
        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.ExternalAction, excluded.ToArray()));
    }

    /// <summary>
    /// Acts only when the owner set the cycle and is the requester. Nothing is created, and Empty
    /// keeps the not-seen list from gaining entries.
    /// </summary>
    private void CycleSet(IssueCycleSetV2 issueCycleSet, IIssue issue)
    {
        if (issueCycleSet.CollaboratorUserId != OwnerUserId || !IsOwnerIssueRequester(issue))
        {
            return;
        }

        List<IssueNotification> newNotifications = [];
        ApplyNotifications(newNotifications, Empty,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(issueCycleSet, OwnerUserId),
                IssueNotificationType.Draft,
                IssueNotificationType.MailStarred,
                IssueNotificationType.SlackIssue,
                IssueNotificationType.Reopened,
                IssueNotificationType.ActivatedAfterDelay,
                IssueNotificationType.CycleOccurred,
                IssueNotificationType.AssigneeInvitationRejected,
                IssueNotificationType.MovedToReview,
                IssueNotificationType.ReviewDeclined,
                IssueNotificationType.Available,
                IssueNotificationType.QuickAdd));
    }

    /// <summary>
    /// Same guard as CycleSet; only the cycle-occurred type is passed to the dismisser.
    /// </summary>
    private void CycleRemoved(IssueCycleRemovedV3 issueCycleRemoved, IIssue issue)
    {
        if (issueCycleRemoved.CollaboratorUserId != OwnerUserId || !IsOwnerIssueRequester(issue))
        {
            return;
        }

        ApplyNotifications(Empty, Empty,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(issueCycleRemoved, OwnerUserId),
                IssueNotificationType.CycleOccurred));
    }

    /// <summary>
    /// Nothing happens while an assignee invitation is pending. Otherwise an owner who is the
    /// assignee gets a CycleOccurred notification, and for any owner the fixed type list is applied
    /// as an external action, whoever repeated the issue.
    /// </summary>
    private void Repeated(IIssue issue)
    {
        if (issue.PendingAssigneeInvitationId is not null)
        {
            return;
        }

        List<IssueNotification> newNotifications = [];
        if (IsOwnerIssueAssignee(issue))
        {
            newNotifications.Add(CreateNotification(IssueNotificationType.CycleOccurred));
        }

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.ExternalAction,
                IssueNotificationType.CycleOccurred,
                IssueNotificationType.MovedToReview,
                IssueNotificationType.AssigneeInvitationRejected,
                IssueNotificationType.Resolved,
                IssueNotificationType.HelpProvided,
                IssueNotificationType.ReviewDeclined,
                IssueNotificationType.Reopened));
    }
    
    /// <summary>
    /// Creates nothing. The id list holds ManualPingReceived notifications whose parsed ping source
    /// is not the new requester. It is a lazy query, evaluated when the dismisser enumerates it.
    /// The action counts as the owner's own only when the editor is the owner.
    /// </summary>
    public void RequesterHasChanged(Editor editor, NewRequester newRequester)
    {
        List<IssueNotification> newNotifications = [];
        IssueNotificationType[] notExcluded = [IssueNotificationType.HelpProvided, IssueNotificationType.MovedToReview,
                          IssueNotificationType.UserAddedAsWatcher];
        var idsToKeep = _currentNotifications.Values
            .Where(x => x.Type == IssueNotificationType.ManualPingReceived &&
                        ManualPingReceivedData.Parse(x.Data)?.SourceUserId != newRequester.UserId)
            .Select(x => x.Id);
        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(editor, OwnerUserId),
                idsToKeep,
                notExcluded
            ));
    }

    /// <summary>
    /// Same shape as RequesterHasChanged, but with an empty id list and a longer type list.
    /// </summary>
    public void UserRemovedFromRequesterRole(Editor editor)
    {
        List<IssueNotification> newNotifications = [];
        IssueNotificationType[] notExcluded = [IssueNotificationType.HelpProvided, IssueNotificationType.MovedToReview,
                          IssueNotificationType.ManualPingReceived, IssueNotificationType.CommentReceived,
                          IssueNotificationType.CommentReactionAdded, IssueNotificationType.MailStarred,
                          IssueNotificationType.SlackIssue, IssueNotificationType.QuickAdd,
                          IssueNotificationType.UserSetAsRequester, IssueNotificationType.UserAddedAsWatcher];
        IEnumerable<Id<IssueNotification>> idsToKeep = [];
        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(editor, OwnerUserId),
                idsToKeep,
                notExcluded
            ));
    }

    /// <summary>
    /// If the issue is in review, the new requester also gets a MovedToReview notification naming
    /// the current assignee. A UserSetAsRequester notification then records the editor and the
    /// previous requester, and its id is generated second. Dismissal is judged as an external
    /// action even when the owner made the change.
    /// </summary>
    public void UserSetAsRequester(Editor editor, PreviousRequester previousRequester, IIssue issue)
    {
        List<IssueNotification> newNotifications = [];
        IssueNotificationType[] notExcluded = [IssueNotificationType.HelpProvided, IssueNotificationType.UserAddedAsWatcher];
        IEnumerable<Id<IssueNotification>> idsToKeep = [];

        if (issue.State == IssueState.InReview)
        {
            newNotifications.Add(CreateNotification(IssueNotificationType.MovedToReview,
                MovedToReviewData.Build(issue.AssigneeId)));
        }

        newNotifications.Add(CreateNotification(IssueNotificationType.UserSetAsRequester,
            UserSetAsRequesterData.Build(editor.UserId, previousRequester.UserId)));

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.ExternalAction,
                idsToKeep,
                notExcluded
            ));
    }

    /// <summary>
    /// The type list grows with the owner's role. An assignee adds six progress types. A requester
    /// gets a MovedToReview notification naming the event's assignee, and HelpRequested is added to
    /// the list; an owner in both roles gets both changes.
    /// </summary>
    private void MovedToReview(IIssue issue, IssueMovedToReviewV2 movedToReview)
    {
        List<IssueNotification> newNotifications = [];
        List<IssueNotificationType> excludedType = [
            IssueNotificationType.ManualPingReceived,
            IssueNotificationType.CommentReceived,
            IssueNotificationType.CommentReactionAdded,
        ];
        if (IsOwnerIssueAssignee(issue))
        {
            excludedType.Add(IssueNotificationType.HelpProvided);
            excludedType.Add(IssueNotificationType.ReviewDeclined);
            excludedType.Add(IssueNotificationType.Reopened);
            excludedType.Add(IssueNotificationType.ActivatedAfterDelay);
            excludedType.Add(IssueNotificationType.Available);
            excludedType.Add(IssueNotificationType.CycleOccurred);
        }

        if (IsOwnerIssueRequester(issue))
        {
            newNotifications.Add(CreateNotification(IssueNotificationType.MovedToReview,
                MovedToReviewData.Build(movedToReview.AssigneeId)));
            excludedType.Add(IssueNotificationType.HelpRequested);
        }

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(movedToReview, OwnerUserId), excludedType.ToArray()));
    }

    /// <summary>
    /// Only an owner who is the assignee is notified, with the declining requester in the data. An
    /// owner who is the requester adds HelpRequested to the type list.
    /// </summary>
    private void ReviewDeclined(IIssue issue, IssueReviewDeclinedV1 reviewDeclined)
    {
        List<IssueNotification> newNotifications = [];
        List<IssueNotificationType> excludedType = [
            IssueNotificationType.MovedToReview,
            IssueNotificationType.ManualPingReceived
        ];
        if (IsOwnerIssueAssignee(issue))
        {
            excludedType.Add(IssueNotificationType.Reopened);
            excludedType.Add(IssueNotificationType.Available);
            excludedType.Add(IssueNotificationType.CommentReceived);
            excludedType.Add(IssueNotificationType.CommentReactionAdded);            
            newNotifications.Add(CreateNotification(IssueNotificationType.ReviewDeclined,
                ReviewDeclinedData.Build(reviewDeclined.RequesterId)));
        }

        if (IsOwnerIssueRequester(issue))
        {
            excludedType.Add(IssueNotificationType.HelpRequested);
        }

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(reviewDeclined, OwnerUserId), excludedType.ToArray()));
    }

    /// <summary>
    /// Creates nothing, with Empty for the not-seen list. An owner who is the assignee adds the
    /// comment type to the list.
    /// </summary>
    private void ReviewWithdrawn(IIssue issue, IssueReviewWithdrawnV1 reviewWithdrawn)
    {
        List<IssueNotification> newNotifications = [];

        List<IssueNotificationType> excludedType = [
            IssueNotificationType.MovedToReview
        ];
        if (IsOwnerIssueAssignee(issue))
        {
            excludedType.Add(IssueNotificationType.CommentReceived);
        }

        ApplyNotifications(newNotifications, Empty,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(reviewWithdrawn, OwnerUserId), excludedType.ToArray()));
    }

    /// <summary>
    /// Three cases. If the owner is the assignee, the list becomes ManualPingReceived plus every
    /// enum value, and a Resolved notification naming the resolver is created only when assignee
    /// and requester differ. If the owner is only the requester, the list holds every value except
    /// CommentReceived. If neither, the list holds only ManualPingReceived.
    /// </summary>
    private void Resolved(IIssue issue, IssueResolvedV4 issueResolved)
    {
        List<IssueNotification> newNotifications = [];
        List<IssueNotificationType> excludedType = [IssueNotificationType.ManualPingReceived];
        if (IsOwnerIssueAssignee(issue))
        {
            // An owner who both requested and resolved the issue is the assignee but the issue is
            // not shared, so no Resolved notification is created.
            if (IsIssueShared(issue))
            {
                newNotifications.Add(CreateNotification(IssueNotificationType.Resolved,
                    IssueResolvedData.Build(issueResolved.CollaboratorId)));
            }
            
            excludedType.AddRange(Enum.GetValues<IssueNotificationType>());
        } else if (IsOwnerIssueRequester(issue))
        {
            // keep the received comments
            excludedType.AddRange(Enum.GetValues<IssueNotificationType>()
                .Except([IssueNotificationType.CommentReceived]));
        }
        
        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(_currentNotifications, DismissalActions.Build(issueResolved, OwnerUserId), excludedType.ToArray()));
    }

    /// <summary>
    /// Only an owner who is the assignee can be notified, and only when someone else reopened the
    /// issue. editorUserId is the event's collaborator, which is also recorded in the data.
    /// </summary>
    private void Reopened(Id<Domain.Users.User> editorUserId, IIssue issue, IssueReopenedV1 issueReopened)
    {
        List<IssueNotification> newNotifications = [];
        List<IssueNotification> newNotSeenNotifications = [];
        List<IssueNotificationType> excludedType = [IssueNotificationType.Resolved, IssueNotificationType.ManualPingReceived];
        if (IsOwnerIssueAssignee(issue))
        {
            excludedType.Add(IssueNotificationType.CommentReceived);
            excludedType.Add(IssueNotificationType.CommentReactionAdded);

            if (editorUserId != OwnerUserId)
            {
                var notification = CreateNotification(IssueNotificationType.Reopened,
                    ReopenIssueData.Build(issueReopened.CollaboratorId));
                newNotifications.Add(notification);
                // The notification goes into both lists explicitly through the three-list form; in
                // every other case both lists stay empty.
                newNotSeenNotifications.Add(notification);                
            }
        }

        ApplyNotifications(newNotifications, newNotSeenNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(issueReopened, OwnerUserId), excludedType.ToArray()));
    }

    /// <summary>
    /// Only the owner named as helper is notified, with the requesting editor in the data. An owner
    /// who is the assignee adds five progress types to the type list.
    /// </summary>
    private void HelpRequested(IIssue issue, IssueHelpRequestedV2 helpRequested)
    {
        List<IssueNotification> newNotifications = [];
        List<IssueNotificationType> excludedType = [
            IssueNotificationType.ManualPingReceived,
            IssueNotificationType.UserAddedAsWatcher
        ];

        if (IsOwnerIssueAssignee(issue))
        {
            excludedType.Add(IssueNotificationType.HelpProvided);
            excludedType.Add(IssueNotificationType.ReviewDeclined);
            excludedType.Add(IssueNotificationType.Reopened);
            excludedType.Add(IssueNotificationType.ActivatedAfterDelay);
            excludedType.Add(IssueNotificationType.Available);
        }

        if (OwnerUserId == helpRequested.HelperUserId)
        {
            excludedType.Add(IssueNotificationType.CommentReactionAdded);
            newNotifications.Add(CreateNotification(IssueNotificationType.HelpRequested,
                HelpRequestedData.Build(helpRequested.EditorId)));
        }

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(helpRequested, OwnerUserId), excludedType.ToArray()));
    }

    /// <summary>
    /// Serves both a single cancellation and a reset of help requests, and creates nothing. An
    /// owner who is the assignee adds the ping type to the list.
    /// </summary>
    private void HelpRequestWithdrawn(IEvent @event, IIssue issue)
    {
        List<IssueNotification> newNotifications = [];
        List<IssueNotificationType> excludedType = [
            IssueNotificationType.HelpRequested
        ];
        if (IsOwnerIssueAssignee(issue))
        {
            excludedType.Add(IssueNotificationType.ManualPingReceived);
        }

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(@event, OwnerUserId), excludedType.ToArray()));
    }

    /// <summary>
    /// An owner who is the assignee is notified, with the helper's id in the data. When the owner
    /// is the helper, more types join the list; an owner in both roles adds some types twice, which
    /// leaves the set of types unchanged.
    /// </summary>
    private void HelpProvided(IIssue issue, IssueHelpProvidedV2 helpProvided)
    {
        List<IssueNotification> newNotifications = [];
        List<IssueNotificationType> excludedType = [];
        if (IsOwnerIssueAssignee(issue))
        {
            newNotifications.Add(CreateNotification(IssueNotificationType.HelpProvided,
                HelpProvidedData.Build(helpProvided.EditorId)));
            excludedType.Add(IssueNotificationType.CommentReceived);
            excludedType.Add(IssueNotificationType.ManualPingReceived);
            excludedType.Add(IssueNotificationType.CommentReactionAdded);
        }

        if (OwnerUserId == helpProvided.EditorId)
        {
            // the owner provided the help, so the help request notification is no longer needed
            excludedType.Add(IssueNotificationType.HelpRequested);
            excludedType.Add(IssueNotificationType.CommentReceived);
            excludedType.Add(IssueNotificationType.ManualPingReceived);
        }

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(helpProvided, OwnerUserId), excludedType.ToArray()));
    }

    /// <summary>
    /// An owner's own comment creates nothing and only runs the dismissal below. Anyone else's
    /// comment notifies the owner if the owner takes part in the issue, is mentioned, or watches
    /// it.
    /// </summary>
    private void CommentAdded(CommentCreatedV6 commentCreated, IIssue issue, IIssueAssigneeInvitation? invitation)
    {
        if (commentCreated.AuthorUserId == OwnerUserId)
        {
            // no notifications for own comments, the comment related ones are dismissed
            ApplyNotifications(new List<IssueNotification>(),
                NotificationsDismisser.SelectNotificationsToDismiss(
                    _currentNotifications, DismissalActions.Build(commentCreated, OwnerUserId),
                    IssueNotificationType.CommentReceived,
                    IssueNotificationType.ManualPingReceived,
                    IssueNotificationType.CommentReactionAdded));
            return;
        }

        // For a null invitation, or one with no designated acceptor, the pending-assignee check is
        // false.
        bool isToCommenter =
            IsOwnerIssueRequester(issue) || IsOwnerIssueAssignee(issue) || IsOwnerDirectPendingAssignee(invitation);
        // Comparing with true turns a null mention list into false. Only collaborator mentions
        // count, and the mentioned id is cast to a user id before the comparison.
        bool isToMentioned = commentCreated.AuthorUserId != OwnerUserId &&
                             commentCreated.Mentions?.Any(x =>
                                 x.MentionedType == CommentMentionType.Collaborator &&
                                 (Id<Domain.Users.User>)x.MentionedId == OwnerUserId) == true;
        
        bool isAsWatcher = issue.Watchers.Contains(OwnerUserId);
        
        // When none of the three conditions holds, nothing is applied at all, so this comment
        // triggers no dismissal either.
        if (isToCommenter || isToMentioned || isAsWatcher)
        {
            var newNotifications = new List<IssueNotification>
            {
                CreateNotification(IssueNotificationType.CommentReceived,
                    CommentReceivedData.Build(commentCreated.CommentId))
            };

            ApplyNotifications(newNotifications,
                NotificationsDismisser.SelectNotificationsToDismiss(
                    _currentNotifications, DismissalActions.Build(commentCreated, OwnerUserId),
                    IssueNotificationType.CommentReactionAdded));
        }
    }

    /// <summary>
    /// Finds the first comment-received notification for the removed comment by parsing each
    /// candidate's data, and dismisses it. It then dismisses each reaction notification for the
    /// same comment. Each dismissal goes through DismissNotification with the event-derived action.
    /// </summary>
    private void CommentRemoved(CommentRemovedV1 commentRemovedV1)
    {
        var currentNotification = CurrentNotifications
            .Where(x => x.Value.Type == IssueNotificationType.CommentReceived)
            .Select(x => x.Value)
            .FirstOrDefault(x => CommentReceivedData.Parse(x.Data).CommentId == commentRemovedV1.CommentId);

        var dismissalAction = DismissalActions.Build(commentRemovedV1, OwnerUserId);

        if (currentNotification is not null)
        {
            DismissNotification(currentNotification.Id, dismissalAction);
        }

        var currentReactionNotifications = CurrentNotifications
            .Where(x => x.Value.Type == IssueNotificationType.CommentReactionAdded)
            .Select(x => x.Value)
            .Where(x => CommentReactionData.Parse(x.Data).CommentId == commentRemovedV1.CommentId);

        foreach (var notification in currentReactionNotifications)
        {
            DismissNotification(notification.Id, dismissalAction);
        }
    }

    /// <summary>
    /// Acts only when the owner activated the issue while outside any lifecycle stage; a null
    /// lifecycle counts as outside.
    /// </summary>
    private void DismissNotificationsAfterMarkedAsActive(IssueMarkedAsActiveV4 issueMarkedAsActive,
        IIssueLifecycle? lifecycle)
    {
        if (issueMarkedAsActive.EditorId != OwnerUserId || (lifecycle is not null && lifecycle.Stage !=
            IssueLifecycleStage.None))
        {
            return;
        }

        ApplyNotifications(Empty, Empty,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(issueMarkedAsActive, OwnerUserId),
                IssueNotificationType.Resolved));
    }

    /// <summary>
    /// Only the author of the comment that got the reaction is notified. The notification records
    /// the comment, the reacting user and the reaction type, and the dismisser is consulted without
    /// a type list either way.
    /// </summary>
    private void CommentReactionAdded(CommentReactionAddedV1 commentReactionAdded)
    {
        List<IssueNotification> newNotifications = [];
        if (commentReactionAdded.AuthorUserId == OwnerUserId)
        {
            newNotifications.Add(CreateNotification(IssueNotificationType.CommentReactionAdded,
                CommentReactionData.Build(commentReactionAdded.CommentId, commentReactionAdded.UserId,
                    commentReactionAdded.ReactionType)));
        }

        ApplyNotifications(newNotifications,
            NotificationsDismisser.SelectNotificationsToDismiss(
                _currentNotifications, DismissalActions.Build(commentReactionAdded, OwnerUserId)));
    }

    /// <summary>
    /// Matches on all three stored values, so removing one reaction leaves notifications for other
    /// users' reactions or other reaction types. Only the first match is dismissed.
    /// </summary>
    private void CommentReactionRemoved(CommentReactionRemovedV1 commentReactionRemoved)
    {
        var notification = CurrentNotifications.Where(x => x.Value.Type == IssueNotificationType.CommentReactionAdded)
            .Select(x => x.Value)
            .FirstOrDefault(x =>
            {
                var data = CommentReactionData.Parse(x.Data);
                return data.CommentId == commentReactionRemoved.CommentId &&
                       data.UserId == commentReactionRemoved.UserId &&
                       data.ReactionType == commentReactionRemoved.ReactionType;
            });

        var dismissalAction = DismissalActions.Build(commentReactionRemoved, OwnerUserId);
        if (notification is not null)
        {
            DismissNotification(notification.Id, dismissalAction);
        }
    }

    /// <summary>
    /// A notification without data gets an empty dictionary rather than null.
    /// </summary>
    private IssueNotification CreateNotification(IssueNotificationType type)
    {
        return CreateNotification(type, new Dictionary<string, object>());
    }

    /// <summary>
    /// Each call uses up an id at once, by applying NotificationIdGeneratedV1 before the
    /// notification itself is recorded. A notification created while locked starts hidden, matching
    /// what Lock does to existing ones.
    /// </summary>
    private IssueNotification CreateNotification(IssueNotificationType type, IReadOnlyDictionary<string, object> data)
    {
        IssueNotificationState state = IsLocked
            ? IssueNotificationState.Hidden
            : IssueNotificationState.Active;
        return new IssueNotification(GenerateNotificationId(), type, state, data);
    }

    #endregion

    #region Busyness rules

    private bool IsOwnerIssueRequester(IIssue issue)
    {
        return issue.RequesterId == OwnerUserId;
    }

    private bool IsOwnerIssueAssignee(IIssue issue)
    {
        return issue.AssigneeId == OwnerUserId;
    }

    /// <summary>
    /// Shared means the assignee and the requester differ; an issue that one person both requested
    /// and holds is not shared.
    /// </summary>
    private bool IsIssueShared(IIssue issue)
    {
        return issue.AssigneeId != issue.RequesterId;
    }

    /// <summary>
    /// Null-conditional access makes a missing invitation or a missing designated acceptor compare
    /// as not equal to the owner.
    /// </summary>
    private bool IsOwnerDirectPendingAssignee(IIssueAssigneeInvitation? invitation)
    {
        return invitation?.DesignatedAcceptorUserId?.Value == OwnerUserId;
    }

    #endregion

    #region Internal classes

    /// <summary>
    /// Turns a trigger into the flag the dismisser reads: OwnAction when the owner caused it,
    /// ExternalAction otherwise. Both instances are shared and never rebuilt.
    /// </summary>
    private static class DismissalActions
    {
        public static readonly DismissalAction OwnAction = new DismissalAction {IsOwnAction = true};
        public static readonly DismissalAction ExternalAction = new DismissalAction {IsOwnAction = false};
        
        /// <summary>
        /// For events, ownership comes from the correlation's creator, compared with the owner's
        /// raw id value, not from any editor or collaborator field on the event.
        /// </summary>
        public static DismissalAction Build(IEvent @event, Id<Domain.Users.User> ownerUserId)
        {
            if (@event.CorrelationId.CreatorUserId == ownerUserId.Value)
            {
                return OwnAction;
            }

            return ExternalAction;
        }

        /// <summary>
        /// For explicit editor calls, the editor's id is compared with the owner's id directly.
        /// </summary>
        public static DismissalAction Build(Editor editor, Id<Domain.Users.User> ownerUserId)
        {
            if (editor.UserId != ownerUserId)
            {
                return ExternalAction;
            }

            return OwnAction;
        }
    }

    /// <summary>
    /// Editor, PreviousRequester and NewRequester each wrap one user id in a distinct type, so the
    /// compiler rejects swapped arguments in the requester methods.
    /// </summary>
    public readonly struct Editor
    {
        public Editor(Id<Domain.Users.User> userId)
        {
            UserId = userId;
        }

        public Id<Domain.Users.User> UserId { get; }
    }

    public readonly struct PreviousRequester
    {
        public PreviousRequester(Id<Domain.Users.User> userId)
        {
            UserId = userId;
        }

        public Id<Domain.Users.User> UserId { get; }
    }

    public readonly struct NewRequester
    {
        public NewRequester(Id<Domain.Users.User> userId)
        {
            UserId = userId;
        }

        public Id<Domain.Users.User> UserId { get; }
    }

    #endregion
}
