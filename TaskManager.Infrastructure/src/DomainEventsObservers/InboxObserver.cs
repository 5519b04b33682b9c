/*
 * Projects a user's issue-notification events into inbox item views through a materialized-view
 * writer, and queues certain notifications for dismissal. The overridden When routes each
 * supported event to its handler. NotificationsChangedV1 inserts one view per new notification and
 * removes the views of removed ids. IssueNotificationsArchivedV3 initializes a view for each
 * current notification, lock and unlock events touch the issue's views, and state changes reset
 * CreatedAt. Notifications of the three dismissal types are gathered per issue in a shared map,
 * and AcceptChanges sends them as DismissIssueNotifications commands after the base accepts its
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application;
using TaskManager.Application.IssueNotifications;
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.IssueNotifications.Events;
using TaskManager.Domain.IssueNotifications.NotificationData;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers.Policies;
using static TaskManager.Infrastructure.DomainEventsObservers.Specifications.InboxVNextViews;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Inbox;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class InboxObserver : UserDomainEventsObserver<InboxObserver>
{
    /// <summary>
    /// Shared target of every handler; each write is given either the triggering event or a change
    /// source.
    /// </summary>
    private readonly MaterializedViewProjectionWriter<InboxItemVNextView> _writer;
    /// <summary>
    /// Supplies either an external change source or one derived from a specific event; handlers
    /// choose between them per write.
    /// </summary>
    private readonly ICreateMaterializedViewChangeSource _changeSourceFactory;
    /// <summary>
    /// Accumulates source events through AppendSourceEvent and is only turned into a dispatcher in
    /// AcceptChanges.
    /// </summary>
    private readonly IBuildPolicyCommandsDispatcher _commandsDispatcherBuilder;

    public InboxObserver(UserProfile userProfile,
        MaterializedViewProjectionWriter<InboxItemVNextView> writer,
        ICreateMaterializedViewChangeSource changeSourceFactory,
        IBuildPolicyCommandsDispatcher commandsDispatcherBuilder)
        : base(userProfile)
    {
        _writer = writer;
        _changeSourceFactory = changeSourceFactory;
        _commandsDispatcherBuilder = commandsDispatcherBuilder;
    }

    /// <summary>
    /// Pending dismissals per issue, filled by DismissNotExistingNotifications, pruned when a
    /// removed id arrives, and read in AcceptChanges; the HashSet keeps one entry when the same
    /// notification id is queued twice.
    /// </summary>
    private readonly Dictionary<Id<Issue>, HashSet<Id<IssueNotification>>> _notificationsToDismiss = new();

    /// <summary>
    /// Events of any other type fall through the switch and are ignored; the Revert methods are not
    /// reached from here.
    /// </summary>
    protected override void When(IEvent @event, EventOrigin origin)
    {
        switch (@event)
        {
            case NotificationsChangedV1 e:
                When(e, origin);
                break;
            case IssueNotificationsLockedV1 e:
                When(e);
                break;
            case IssueNotificationsUnlockedV1 e:
                When(e);
                break;
            case NotificationsStateChangedV1 e:
                When(e);
                break;
            case IssueNotificationsArchivedV3 e:
                When(e, origin);
                break;
        }
    }

    public void When(NotificationsChangedV1 notificationsChanged, EventOrigin origin)
    {
        // A single QuickAdd notification switches the whole batch to the external change source;
        // otherwise the source is built from this event.
        var changeSource =
            notificationsChanged.NewNotifications.Any(x => x.Type == IssueNotificationType.QuickAdd)
                ? _changeSourceFactory.CreateExternalChangeSource()
                : _changeSourceFactory.CreateEventBasedChangeSource(notificationsChanged);


        // The view factory is keyed by notification id, so each new notification yields its own
        // view; Data is a new dictionary holding the notification's entries, not the event's
        // instance.
        _writer.InsertMany(
            (NotificationsChangedV1 e, Func<string, InboxItemVNextView> viewFactory) => e.NewNotifications.Select(
                notification =>
                {
                    var view = viewFactory.Invoke(notification.Id);

                    view.Category = "Issue";
                    view.Subcategory = notification.Type.ToString();
                    view.IssueId = e.IssueId.Value;
                    view.Version = 1;
                    view.ViewId = notification.Id.Value;
                    view.CreatedAt = e.OccuredAt;
                    view.InboxItemId = BuildInboxItemId(e.IssueId, notification.Type, notification.Data);
                    view.Data = new Dictionary<string, object>(notification.Data);
                    return view;
                }), notificationsChanged, changeSource);

        // Runs after the insert, so dismissal-type notifications still get a view, with an empty
        // InboxItemId, before being queued.
        foreach (var notification in notificationsChanged.NewNotifications)
        {
            DismissNotExistingNotifications(notificationsChanged.IssueId, notification, notificationsChanged, origin);
        }

        // Runs after queuing, so an id that is both new and removed in the same event is queued
        // and then dropped from the pending set.
        foreach (var notificationId in notificationsChanged.RemovedNotificationsIds)
        {
            _writer.Remove(By.ViewId(notificationId.Value), notificationsChanged);

            // Only the set for this event's issue is pruned; ids queued under other issues stay.
            if (_notificationsToDismiss.TryGetValue(notificationsChanged.IssueId, out var removedNotificationsIds))
            {
                removedNotificationsIds.Remove(notificationId);
            }
        }
    }

    /// <summary>
    /// Removes every view of the issue, not only the views this event created.
    /// </summary>
    public void Revert(IssueNotificationsCreatedV3 notificationsCreated)
    {
        _writer.RemoveAll(By.IssueId(notificationsCreated.IssueId), notificationsCreated);
    }

    public void Revert(IssueNotificationsArchivedV3 notificationsArchived)
    {
        _writer.RemoveAll(By.IssueId(notificationsArchived.IssueId), notificationsArchived);
    }

    /// <summary>
    /// Touch is the only change; this overload passes the event itself as the change source.
    /// </summary>
    public void When(IssueNotificationsLockedV1 issueNotificationsLocked)
    {
        _writer.Update(By.IssueId(issueNotificationsLocked.IssueId), (view, _) => { view.Touch(); },
            issueNotificationsLocked);
    }

    /// <summary>
    /// Unlike the lock handler, this write uses the external change source and a one-argument
    /// callback.
    /// </summary>
    public void When(IssueNotificationsUnlockedV1 issueNotificationsUnlocked)
    {
        _writer.Update(By.IssueId(issueNotificationsUnlocked.IssueId),
            (view) => { view.Touch(); }, _changeSourceFactory.CreateExternalChangeSource());
    }

    /// <summary>
    /// Each id is updated separately; the callback ignores its event argument and reads OccuredAt
    /// from the captured event, which is the same value.
    /// </summary>
    public void When(NotificationsStateChangedV1 notificationsStateChanged)
    {
        foreach (var notificationId in notificationsStateChanged.NotificationsIds)
        {
            _writer.Update(By.ViewId(notificationId),
                (view, @event) => { view.CreatedAt = notificationsStateChanged.OccuredAt; }, notificationsStateChanged);
        }
    }

    /// <summary>
    /// Initialize runs once per current notification; unlike the insert path, Version is not set
    /// here.
    /// </summary>
    public void When(IssueNotificationsArchivedV3 issueNotificationsArchived, EventOrigin eventOrigin)
    {
        foreach (var notification in issueNotificationsArchived.CurrentNotifications)
        {
            _writer.Initialize(By.ViewId(notification.Id), (view, e) =>
            {
                view.Category = "Issue";
                view.Subcategory = notification.Type.ToString();
                view.IssueId = e.IssueId.Value;
                view.ViewId = notification.Id.Value;
                // Keeps an existing CreatedAt, so re-archiving does not overwrite the earlier
                // time.
                if (view.CreatedAt == default)
                {
                    view.CreatedAt = e.OccuredAt;
                }

                view.InboxItemId = BuildInboxItemId(e.IssueId, notification.Type, notification.Data);
                view.Data = new Dictionary<string, object>(notification.Data);
            }, issueNotificationsArchived);

            DismissNotExistingNotifications(issueNotificationsArchived.IssueId, notification,
                issueNotificationsArchived, eventOrigin);
        }
    }

    /// <summary>
    /// Only the three listed types do anything; for each qualifying notification the source event
    /// is appended again, so two such notifications in one event append it twice.
    /// </summary>
    private void DismissNotExistingNotifications(Id<Issue> issueId, IssueNotification notification,
        IEvent @event, EventOrigin eventOrigin)
    {
        if (notification.Type is IssueNotificationType.IssueDeleted or
            IssueNotificationType.AssigneeInvitationAccepted or
            IssueNotificationType.MailArchived)
        {
            if (!_notificationsToDismiss.TryGetValue(issueId, out var notificationsToDismiss))
            {
                notificationsToDismiss = new HashSet<Id<IssueNotification>>();
                _notificationsToDismiss.Add(issueId, notificationsToDismiss);
            }

            notificationsToDismiss.Add(notification.Id);
            _commandsDispatcherBuilder.AppendSourceEvent(@event, eventOrigin);
        }
    }

    /// <summary>
    /// Most types key on the issue id, so repeated notifications of one type on one issue share an
    /// inbox item; for example, Resolved on an issue whose Value is 42 gives "irs:42". Comment
    /// types key on the comment data. Unknown and the three dismissal types map to an empty string,
    /// and any unlisted enum value throws.
    /// </summary>
    private static string BuildInboxItemId(Id<Issue> issueId, IssueNotificationType notificationType,
        IReadOnlyDictionary<string, object> data)
    {
        return notificationType switch
        {
            IssueNotificationType.Draft => CreateIssueDraftItemId(issueId),
            IssueNotificationType.RequesterInvitationReceived => CreateRequesterInvitationItemId(issueId),
            IssueNotificationType.AssigneeInvitationReceived => CreateAssigneeInvitationItemId(issueId),
            IssueNotificationType.AssigneeInvitationRejected => CreateAssigneeInvitationRejectedItemId(issueId),
            IssueNotificationType.ActivatedAfterDelay => CreateIssueActivatedAfterDelayItemId(issueId),
            IssueNotificationType.CycleOccurred => CreateIssueRepeatedItemId(issueId),
            IssueNotificationType.Reopened => CreateIssueReopenedItemId(issueId),
            IssueNotificationType.Available => CreateIssueAvailableItemId(issueId),
            IssueNotificationType.MovedToReview => CreateIssueMovedToReviewItemId(issueId),
            IssueNotificationType.ReviewDeclined => CreateIssueReviewDeclinedItemId(issueId),
            IssueNotificationType.Resolved => CreateIssueResolvedItemId(issueId),
            IssueNotificationType.HelpRequested => CreateIssueHelpRequestedItemId(issueId),
            IssueNotificationType.HelpProvided => CreateIssueHelpProvidedItemId(issueId),
            IssueNotificationType.CommentReceived => CreateCommentReceivedItemId(data),
            IssueNotificationType.ManualPingReceived => CreateManualPingReceivedItemId(issueId),
            IssueNotificationType.CommentReactionAdded => CreateCommentReactionItemId(data),
            IssueNotificationType.MailStarred => CreateMailStarredItemId(issueId),
            IssueNotificationType.SlackIssue => CreateSlackIssueItemId(issueId),
            IssueNotificationType.QuickAdd => CreateQuickAddIssueItemId(issueId),
            IssueNotificationType.UserSetAsRequester => CreateUserSetAsRequesterItemId(issueId),
            IssueNotificationType.UserAddedAsWatcher => CreateUserAddedAsWatcherItemId(issueId),
            IssueNotificationType.Unknown => "",
            IssueNotificationType.IssueDeleted => "",
            IssueNotificationType.AssigneeInvitationAccepted => "",
            IssueNotificationType.MailArchived => "",
            _ => throw new ArgumentOutOfRangeException(nameof(notificationType), notificationType, null)
        };
    }

    private static string CreateUserSetAsRequesterItemId(Id<Issue> issueId)
    {
        return $"usar:{issueId.Value}";
    }

    private static string CreateUserAddedAsWatcherItemId(Id<Issue> issueId)
    {
        return $"uaaw:{issueId.Value}";
    }

    /// <summary>
    /// The base accepts first, then the commands are sent. Issues whose set was emptied by removals
    /// are skipped, and each remaining set is passed as NotificationsIds without copying. Wait
    /// blocks the caller until the send completes.
    /// </summary>
    public override void AcceptChanges()
    {
        base.AcceptChanges();
        _commandsDispatcherBuilder.Build(UserProfile)
            .SendAsync(_notificationsToDismiss
                .Where(x => x.Value.Any())
                .Select(x => new DismissIssueNotifications
                {
                    IssueId = x.Key,
                    NotificationsIds = x.Value,
                    UserId = UserProfile.UserId
                })
                .ToArray())
            .Wait();
    }

    private static string CreateAssigneeInvitationItemId(Id<Issue> issueId)
    {
        return $"iair:{issueId.Value}";
    }

    private static string CreateAssigneeInvitationRejectedItemId(Id<Issue> issueId)
    {
        return $"air:{issueId.Value}";
    }

    private static string CreateRequesterInvitationItemId(Id<Issue> issueId)
    {
        return $"irir:{issueId.Value}";
    }

    private static string CreateIssueDraftItemId(Id<Issue> issueId)
    {
        return $"id:{issueId.Value}";
    }

    private static string CreateIssueActivatedAfterDelayItemId(Id<Issue> issueId)
    {
        return $"aad:{issueId.Value}";
    }

    private static string CreateIssueRepeatedItemId(Id<Issue> issueId)
    {
        return $"ir:{issueId.Value}";
    }

    private static string CreateIssueReopenedItemId(Id<Issue> issueId)
    {
        return $"iro:{issueId.Value}";
    }

    private static string CreateIssueAvailableItemId(Id<Issue> issueId)
    {
        return $"iul:{issueId.Value}";
    }

    private static string CreateIssueReviewDeclinedItemId(Id<Issue> issueId)
    {
        return $"ird:{issueId.Value}";
    }

    private static string CreateIssueResolvedItemId(Id<Issue> issueId)
    {
        return $"irs:{issueId.Value}";
    }

    private static string CreateIssueMovedToReviewItemId(Id<Issue> issueId)
    {
        return $"imr:{issueId.Value}";
    }

    private static string CreateIssueHelpRequestedItemId(Id<Issue> issueId)
    {
        return $"ihr:{issueId.Value}";
    }

    private static string CreateIssueHelpProvidedItemId(Id<Issue> issueId)
    {
        return $"ihp:{issueId.Value}";
    }

    private static string CreateCommentReceivedItemId(IReadOnlyDictionary<string, object> data)
    {
        var eventData = CommentReceivedData.Parse(data);
        // Without a comment id, a new GUID in "N" format (32 hex digits, no hyphens) is used, so
        // the item id differs on every call, including replays of the same event.
        return $"icr:{(eventData.CommentId?.Value ?? Guid.NewGuid().ToString("N"))}";
    }

    private static string CreateManualPingReceivedItemId(Id<Issue> issueId)
    {
        return $"impr:{issueId.Value}";
    }

    private static string CreateCommentReactionItemId(IReadOnlyDictionary<string, object> data)
    {
        var eventData = CommentReactionData.Parse(data);
        // Uses the same GUID fallback; combining comment, reacting user and reaction type gives
        // each distinct reaction its own item.
        return $"icrr:{(eventData.CommentId?.Value ?? Guid.NewGuid().ToString("N"))}:{eventData.UserId.Value}:{eventData.ReactionType}";
    }

    private static string CreateMailStarredItemId(Id<Issue> issueId)
    {
        // This builder and the two below interpolate issueId itself rather than issueId.Value, so
        // their text comes from Id<Issue>'s ToString.
        return $"mail-starred:{issueId}";
    }

    private static string CreateSlackIssueItemId(Id<Issue> issueId)
    {
        return $"slack:{issueId}";
    }

    private static string CreateQuickAddIssueItemId(Id<Issue> issueId)
    {
        return $"quick-add:{issueId}";
    }
}
