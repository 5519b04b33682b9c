/*
 * Keeps one NewActivityBoxItemView row for each issue notification the user has not yet seen, and
 * keys each row by its notification id. A not-seen change inserts rows for the new notifications
 * and removes rows for the ids it drops; its revert removes only the rows it inserted. An
 * archived-notifications snapshot works in two steps. It first deletes the issue's rows whose
 * notification is not both current and not seen, then initializes rows for the ones that remain.
 * Reverting that snapshot clears every row of the issue.
 */
using System.Linq;
using TaskManager.Application;
using TaskManager.Application.Inbox;
using TaskManager.Common.ReadModel;
using TaskManager.Domain;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.IssueActivities.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.IssueNotifications.Events;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Inbox;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class NewActivityBoxObserver : UserDomainEventsObserver<NewActivityBoxObserver>
{
    private readonly MaterializedViewProjectionWriter<NewActivityBoxItemView> _writer;

    public NewActivityBoxObserver(
        UserProfile userProfile,
        MaterializedViewProjectionWriter<NewActivityBoxItemView> writer)
        : base(userProfile)
    {
        _writer = writer;
    }

    public void When(NotSeenNotificationsChangedV1 notSeenNotificationsChanged)
    {
        // The view factory receives the notification id as the view id, the same key
        // ActiveNotificationsBoxItemByViewId uses, so Remove can find these rows later.
        _writer.InsertMany<NotSeenNotificationsChangedV1>((e, viewFactory) =>
        {
            return e.NewNotifications
                .Select(notification =>
                {
                    var view = viewFactory((string)notification.Id);
                    view.Category = "Issue";
                    view.Subcategory = notification.Type.ToString();
                    view.IssueId = e.IssueId.Value;
                    // Version is set only on this insert path; rows created from the archive
                    // snapshot do not set it.
                    view.Version = 1;
                    view.NotificationId = (string)notification.Id;
                    view.CreatedAt = e.OccuredAt;
                    // Copies the entries into a new dictionary, so the view does not share the
                    // event's dictionary instance.
                    view.Data = new Dictionary<string, object>(notification.Data);

                    return view;
                });
        }, notSeenNotificationsChanged);

        // Each removed id serves as both the view id and the NotificationId the spec matches.
        foreach (var notificationIdNotSeen in notSeenNotificationsChanged.RemovedNotifications)
        {
            _writer.Remove(new ActiveNotificationsBoxItemByViewId((string)notificationIdNotSeen), notSeenNotificationsChanged);
        }
    }

    public void Revert(NotSeenNotificationsChangedV1 notSeenNotificationsChanged)
    {
        // Only the rows this event inserted are removed; the rows it removed are not re-created
        // here.
        foreach (var notificationIdNotSeen in notSeenNotificationsChanged.NewNotifications)
        {
            _writer.Remove(new ActiveNotificationsBoxItemByViewId(notificationIdNotSeen.Id.Value),
                notSeenNotificationsChanged);
        }
    }

    public void When(IssueNotificationsArchivedV3 issueNotificationsArchived)
    {
        // ToDictionary throws if two current notifications share an id.
        var currentNotifications = issueNotificationsArchived.CurrentNotifications.ToDictionary(x => x.Id);

        // Keeps only the not-seen ids that also exist among the current notifications. For
        // example, current {A,B,C} with not-seen {B,D} gives [B].
        var notSeenNotifications = issueNotificationsArchived.NotSeenNotifications
            .Where(currentNotifications.ContainsKey)
            .Select(x => currentNotifications[x])
            .ToList();

        // Continuing the example, the issue's rows for A, C and D are removed and only B's row is
        // kept, so the loop below never deletes anything it writes.
        _writer.RemoveAll(new ActiveNotificationsBoxItemsOfIssueExcept((string)issueNotificationsArchived.IssueId,
            notSeenNotifications.Select(x => x.Id.Value).ToList()), issueNotificationsArchived);
        
        foreach (var notification in notSeenNotifications)
        {
            _writer.Initialize(
                new ActiveNotificationsBoxItemByViewId(notification.Id.Value),
                (view, e, notification) =>
                {
                    view.Category = "Issue";
                    view.Subcategory = notification.Type.ToString();
                    view.IssueId = e.IssueId.Value;
                    view.NotificationId = (string)notification.Id;
                    // A row that already has a creation date keeps it, so re-applying the snapshot
                    // does not reset the time a notification first appeared.
                    if (view.CreatedAt == default)
                    {
                        view.CreatedAt = e.OccuredAt;
                    }

                    view.Data = new Dictionary<string, object>(notification.Data);
                },
                issueNotificationsArchived,
                notification);
        }
    }

    /// <summary>
    /// Removes all of the issue's rows, whichever event created them.
    /// </summary>
    public void Revert(IssueNotificationsArchivedV3 issueNotificationsArchived)
    {
        _writer.RemoveAll(new ActiveNotificationsBoxItemByIssueId((string)issueNotificationsArchived.IssueId),
            issueNotificationsArchived);
    }

    /// <summary>
    /// Finds a row by notification id; its ViewId is that same id string.
    /// </summary>
    private class ActiveNotificationsBoxItemByViewId : IViewByIdSpecification<NewActivityBoxItemView>
    {
        private readonly string _id;

        public ActiveNotificationsBoxItemByViewId(string id)
        {
            _id = id;
            ViewId = new ViewId(id);
        }

        public System.Linq.Expressions.Expression<Func<NewActivityBoxItemView, bool>> Expression =>
            view => view.NotificationId == _id;

        public ViewId ViewId { get; }
    }

    private class ActiveNotificationsBoxItemByIssueId : IViewSpecification<NewActivityBoxItemView>
    {
        private readonly string _id;

        public ActiveNotificationsBoxItemByIssueId(string id)
        {
            _id = id;
        }

        public System.Linq.Expressions.Expression<Func<NewActivityBoxItemView, bool>> Expression =>
            view => view.IssueId == _id;

        public Func<NewActivityBoxItemView, bool> Filter => view => view.IssueId == _id;
    }

    /// <summary>
    /// Matches the issue's rows whose notification id is not in the kept list. Expression and
    /// Filter must stay identical.
    /// </summary>
    private class ActiveNotificationsBoxItemsOfIssueExcept : IViewSpecification<NewActivityBoxItemView>
    {
        private readonly string _issueId;
        /// <summary>
        /// List.Contains checks each row against the ids one by one, so the cost grows with the
        /// number of kept ids.
        /// </summary>
        private readonly List<string> _keptNotificationsIds;

        public ActiveNotificationsBoxItemsOfIssueExcept(string issueId, List<string> keptNotificationsIds)
        {
            _issueId = issueId;
            _keptNotificationsIds = keptNotificationsIds;
        }

        public System.Linq.Expressions.Expression<Func<NewActivityBoxItemView, bool>> Expression =>
            view => view.IssueId == _issueId && _keptNotificationsIds.Contains(view.NotificationId) == false;


        public Func<NewActivityBoxItemView, bool> Filter =>
            view => view.IssueId == _issueId && _keptNotificationsIds.Contains(view.NotificationId) == false;
    }
}
