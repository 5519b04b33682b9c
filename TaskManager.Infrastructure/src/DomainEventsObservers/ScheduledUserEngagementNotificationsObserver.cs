/*
 * Keeps the read model of one user's scheduled engagement notifications, one view per date and
 * channel, in step with engagement events. Creating a notification sets a single view keyed by
 * owner, date and channel and clears any removal mark. Reverting a creation or removing a
 * notification only stamps RemovedAt on views for that date. A UserNotifiedV1 event deletes every
 * view dated on or before the notification day, and an archived engagement rebuilds the views that
 * fall after the latest notified day. Three private specifications select views by exact date, by
 * earlier date, or by date and channel with a composed id.
 */
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Types;
using TaskManager.Domain.UsersEngagement;
using TaskManager.Domain.UsersEngagement.Events;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.UserEngagement.Views;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class ScheduledUserEngagementNotificationsObserver : UserDomainEventsObserver<ScheduledUserEngagementNotificationsObserver>
{
    private readonly MaterializedViewProjectionWriter<ScheduledUserEngagementNotificationsView>
        _engagementNotificationsWriter;

    public ScheduledUserEngagementNotificationsObserver(
        UserProfile userProfile,
        MaterializedViewProjectionWriter<ScheduledUserEngagementNotificationsView> engagementNotificationsWriter
         ) : base(userProfile)
    {
        _engagementNotificationsWriter = engagementNotificationsWriter;
    }
    
    public void When(UserEngagementNotificationCreatedV1 engagementNotificationCreated)
    { 
        var date = engagementNotificationCreated.NotificationDate;
        var channel = engagementNotificationCreated.Channel;
        // SetSingle uses the date-and-channel key. RemovedAt is reset to null, so creating a
        // notification again for a slot that was soft-removed clears that mark, and the view is
        // marked initialized inside the setter.
        _engagementNotificationsWriter.SetSingle(
            new NotificationByDateAndChannel(date, channel, UserProfile.UserId!.Value),
            (view, e) =>
            {
                view.NotificationDate = e.NotificationDate.ToDateTime();
                view.Category = e.Category;
                view.MessageReference = e.Message.Reference;
                view.MessageVariant = e.Message.Variant;
                view.Channel = e.Channel.ToString();
                view.OwnerUserId = UserProfile.UserId!.Value;
                view.RemovedAt = null;
                _engagementNotificationsWriter.MarkInitialized(view);
            },
            engagementNotificationCreated);
    }
    
    public void Revert(UserEngagementNotificationCreatedV1 engagementNotificationCreated)
    {
        // Reverting a creation soft-marks the view for that date and channel with the event time
        // instead of deleting it.
        _engagementNotificationsWriter.Update(
            new NotificationByDate(engagementNotificationCreated.NotificationDate),
            (view, e) =>
            {
                // NotificationByDate matches every channel on the date, so this check limits the
                // mark to the reverted event's channel.
                if (view.Channel == e.Channel.ToString())
                    view.RemovedAt = e.OccuredAt;
            },
            engagementNotificationCreated);
    }
    
    public void When(UserEngagementNotificationRemovedV1 engagementNotificationRemoved)
    {
        // Unlike Revert, there is no channel check here: every view on the removal date gets the
        // event's RemovedAt.
        _engagementNotificationsWriter.Update(
            new NotificationByDate(engagementNotificationRemoved.NotificationDate),
            (view, e) =>
            {
                view.RemovedAt = e.RemovedAt;
            },
            engagementNotificationRemoved);
    }
    
    public void When(UserNotifiedV1 userNotified)
    {
        // The event carries a DateTime, and only its day is kept, so the removals below work on
        // whole days.
        var date = DateOnly.ExtractFromDatetime(userNotified.NotificationDate);

        // The exact-day removal plus the strict before-date removal together clear every view up
        // to and including day D, the day of the notification.
        _engagementNotificationsWriter.Remove(
            new NotificationByDate(date),
            userNotified);
        
        _engagementNotificationsWriter.RemoveAll(
            new NotificationsBeforeDate(date),
            userNotified);
    }
    
    // ensure that not yet notified notifications are created
    public void When(UserEngagementArchivedV1 userEngagementArchived)
    { 
        // Null or empty notified dates give null, so no notification is skipped. Otherwise the
        // latest notified time is truncated to midnight, and any notification on or before that
        // day is treated as already sent.
        DateTime? userNotifiedDate = userEngagementArchived.UserNotifiedAtDates?.Any() == true
            ? userEngagementArchived.UserNotifiedAtDates.Max().Date
            : null;

        foreach (var notification in userEngagementArchived.Notifications)
        {
            if (userNotifiedDate.HasValue && notification.NotificationDate <= userNotifiedDate.Value)
                continue;
            
            _engagementNotificationsWriter.Initialize(
                new NotificationByDateAndChannel(
                    notification.NotificationDate, 
                    notification.Channel, 
                    UserProfile.UserId!.Value),
                (view, e) =>
                {
                    view.NotificationDate = notification.NotificationDate.ToDateTime();
                    view.Category = notification.Category;
                    view.MessageReference = notification.Message.Reference;
                    view.MessageVariant = notification.Message.Variant;
                    view.Channel = notification.Channel.ToString();
                    view.OwnerUserId = UserProfile.UserId!.Value;
                    // The archived RemovedAt is carried over, so notifications that were removed
                    // before archiving come back still marked as removed.
                    view.RemovedAt = notification.RemovedAt;
                },
                userEngagementArchived);
        }
    }

    /// <summary>
    /// Tests for equality with the midnight DateTime of the day; Expression and Filter state the
    /// same test in two forms.
    /// </summary>
    private class NotificationByDate : IViewSpecification<ScheduledUserEngagementNotificationsView>
    {
        private readonly DateTime _date;

        public NotificationByDate(DateOnly dateOnly)
        {
            _date = dateOnly.ToDateTime();
        }

        public Expression<Func<ScheduledUserEngagementNotificationsView, bool>> Expression 
            => view => view.NotificationDate == _date;
        
        public Func<ScheduledUserEngagementNotificationsView, bool> Filter
            => view => view.NotificationDate == _date;
    }
    
    /// <summary>
    /// Matches strictly earlier dates only; the day itself is left to NotificationByDate.
    /// </summary>
    private class NotificationsBeforeDate : IViewSpecification<ScheduledUserEngagementNotificationsView>
    {
        private readonly DateTime _date;

        public NotificationsBeforeDate(DateOnly dateOnly)
        {
            _date = dateOnly.ToDateTime();
        }

        public Expression<Func<ScheduledUserEngagementNotificationsView, bool>> Expression 
            => view => view.NotificationDate < _date;
        
        public Func<ScheduledUserEngagementNotificationsView, bool> Filter
            => view => view.NotificationDate < _date;
    }
    
    private class NotificationByDateAndChannel : IViewByIdSpecification<ScheduledUserEngagementNotificationsView>
    {
        private readonly string _owedUserId;
        private readonly DateTime _date;
        private readonly string _channelName;

        public NotificationByDateAndChannel(
            DateOnly dateOnly, 
            UserEngagementNotificationChannel channel,
            string owedUserId)
        {
            _owedUserId = owedUserId;
            _date = dateOnly.ToDateTime();
            _channelName = channel.ToString();
            // The id joins owner, day and channel with ';', with the day formatted by DateTime's
            // default ToString, so one user, day and channel map to one id.
            ViewId = (ViewId)string.Join(";", _owedUserId, _date.Date, _channelName);
        }

        /// <summary>
        /// The expression tests date and channel only; the owner appears in ViewId but not here.
        /// </summary>
        public Expression<Func<ScheduledUserEngagementNotificationsView, bool>> Expression 
            => view => 
                view.NotificationDate == _date
                && view.Channel == _channelName;

        public ViewId ViewId { get; }
    }
}
