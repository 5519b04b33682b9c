/*
 * Keeps per-user engagement state as an event-sourced aggregate: the inactivity prompt, the user's
 * last activity time, queued notifications, the days the user was notified and the last review
 * prompt per mobile device. Public methods decide whether a change is needed and record it as an
 * event through Apply, or through the prompt and notification child entities. The private When
 * overloads and the archive handler are where this class's fields change, so replaying the stream
 * rebuilds the same state. Archive folds everything into one snapshot event, which
 * When(UserEngagementArchivedV1) restores by replacing every collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Extensions.DynamicExtensions;
using TaskManager.Common.Types;
using TaskManager.Domain.Users;
using TaskManager.Domain.UsersEngagement.Events;
using TaskManager.EventSourcing;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.UsersEngagement;

public class UserEngagement : EventSourcedEntity<UserEngagement>, IAggregateRoot
{
    private Id<User> _userId;
    private DateTime _userLastActivityDate;
    private UserEngagementPrompt _prompt;
    /// <summary>
    /// Source of notification ids; it starts at 1, advances once per applied notification-created
    /// event, and is carried through archive snapshots so ids keep counting after a restore.
    /// </summary>
    private int _nextNotificationId = 1;
    /// <summary>
    /// Latest review prompt time per device id; it only moves forward (see MarkReviewPrompted).
    /// </summary>
    private readonly Dictionary<string, DateTime> _mobileReviewPromptDates = [];
    private readonly IDictionary<Id<UserEngagementNotification>, UserEngagementNotification> _notifications = new Dictionary<Id<UserEngagementNotification>, UserEngagementNotification>();
    /// <summary>
    /// Calendar days, with the time stripped, on which the user was notified; used to allow at most
    /// one UserNotifiedV1 per day.
    /// </summary>
    private readonly HashSet<DateTime> _userNotifiedAtDates = new HashSet<DateTime>();

    public override Id<UserEngagement> Id { get; protected set; }
    public DateOnly? PromptDate => _prompt.PromptDate;

    /// <summary>
    /// Events to persist include those recorded on the prompt and on every notification, not just
    /// the aggregate's own; Union also drops duplicates by equality.
    /// </summary>
    public override IEnumerable<IEvent> MutatingEvents => base.MutatingEvents
            .Union(_notifications.Values.SelectMany(x => x.MutatingEvents))
            .Union(_prompt?.MutatingEvents ?? Enumerable.Empty<IEvent>());

    /// <summary>
    /// Rebuilds the aggregate from a stored event stream at the given version.
    /// </summary>
    public UserEngagement(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    public UserEngagement(Id<UserEngagement> id, Id<User> userId, IHandleUserLocalTime userClock)
    {
        // Order matters: the prompt-created handler reads Id and _userId, which the created event
        // sets first. New engagements start with the prompt enabled and the last activity time set
        // to the user's local now.
        Apply(new UserEngagementCreatedV1(id, userId, userClock.LocalNow));
        Apply(new UserEngagementPromptCreatedV2(id, userId, userClock.LocalNow, true));
    }

    private void When(UserEngagementCreatedV1 engagementCreated)
    {
        Id = engagementCreated.Id;
        _userId = engagementCreated.UserId;
        _userLastActivityDate = engagementCreated.DateCreated;
    }

    private void When(UserEngagementPromptCreatedV2 engagementPromptCreated)
    {
        _prompt = new UserEngagementPrompt(Id, _userId, engagementPromptCreated.IsEnabled);
    }

    public void TurnOnPrompt(IHandleUserLocalTime userClock)
    {
        // If the prompt is already on, nothing is recorded and the activity date is left
        // unchanged.
        if (_prompt.IsEnabled)
        {
            return;
        }

        _prompt.TurnOn(userClock);
        // Turning the prompt back on counts as activity; the call does nothing if the stored time
        // is already at or after local now.
        IncrementActivityDate(userClock.LocalNow);
    }

    private void When(UserEngagementPromptTurnedOnV1 userEngagementPromptTurnedOn)
    {
        _prompt?.When(userEngagementPromptTurnedOn);
    }

    public void TurnOffPrompt()
    {
        if (!_prompt.IsEnabled)
        {
            return;
        }

        _prompt.TurnOff();

        // One UTC timestamp is shared by all removals in this pass.
        var utcNow = ApplicationTime.UtcNow;
        foreach (var notification in _notifications)
        {
            // Remove returns null when it has nothing to record for that notification; a non-null
            // event is applied on the aggregate so it joins its event list.
            var domainEvent = notification.Value.Remove(utcNow);
            if (domainEvent is not null)
            {
                Apply(domainEvent);
            }
        }
    }

    private void When(UserEngagementPromptTurnedOffV1 userEngagementPromptTurnedOff)
    {
        _prompt?.When(userEngagementPromptTurnedOff);
    }

    public void IncrementActivityDate(DateTime date)
    {
        // Activity time only moves forward: with 10:00 stored, a call with 09:00 or 10:00 does
        // nothing, while 11:00 records the new time.
        if (_userLastActivityDate >= date)
        {
            return;
        }

        Apply(new LastActivityDateIncrementedV1(Id, _userId, date));
    }

    private void When(LastActivityDateIncrementedV1 lastActivityDateIncremented)
    {
        _userLastActivityDate = lastActivityDateIncremented.LastActivityDate;
    }

    public void SnoozePrompt(DateOnly snoozeUntil)
    {
        _prompt.Snooze(snoozeUntil);
    }

    private void When(UserEngagementPromptSnoozedV1 userEngagementPromptSnoozed)
    {
        _prompt.When(userEngagementPromptSnoozed);
    }

    /// <summary>
    /// Recalculate returns null when no new prompt is due. Otherwise its InactivePrompt gives the
    /// next prompt date and category, and one notification is created for each channel in messages,
    /// so an empty dictionary creates none.
    /// </summary>
    public void RecalculatePromptDate(IHandleUserLocalTime userClock, IReadOnlyDictionary<UserEngagementNotificationChannel, UserMobilizationMessage> messages)
    {
        var result = _prompt.Recalculate(userClock.LocalNow, _userLastActivityDate);
        if (result is not null)
        {
            CreateNotificationsForPromptDate(result, messages);
        }
    }

    private void CreateNotificationsForPromptDate(InactivePrompt info, IReadOnlyDictionary<UserEngagementNotificationChannel, UserMobilizationMessage> messages)
    {
        foreach (var message in messages)
        {
            // Ids come from _nextNotificationId, which the created-event handler advances. For
            // example, with the counter at 3 and two channels, the ids are "3" and "4" and the
            // counter ends at 5.
            Apply(UserEngagementNotification.CreateFor((Id<UserEngagementNotification>)_nextNotificationId.ToString(), Id, _userId, info.NextPromptDate, message.Key, info.Category, message.Value));
        }
    }

    /// <summary>
    /// The event is accepted so that it replays, but it changes no state here.
    /// </summary>
    private void When(PromptDateRecalculatedV1 promptDateRecalculated)
    {
    }

    private void When(PromptDateSetV1 promptDateSet)
    {
        _prompt.When(promptDateSet);
    }

    private void When(UserEngagementNotificationCreatedV1 userEngagementNotificationCreated)
    {
        // The notification is rebuilt from its creation event alone, as a one-event stream at
        // version 1, and is keyed by its Id; Dictionary.Add throws on a repeated id.
        var notification = new UserEngagementNotification(new[] { userEngagementNotificationCreated }, 1);
        _notifications.Add(notification.Id, notification);
        _nextNotificationId++;
    }

    private void When(UserEngagementNotificationRemovedV1 userEngagementNotificationRemoved)
    {
        // Removal events for ids that are not held are ignored.
        if (_notifications.TryGetValue(userEngagementNotificationRemoved.Id, out var notification))
        {
            notification.AsDynamic().When(userEngagementNotificationRemoved);
        }
    }

    public bool MarkUserNotified(DateTime notificationDate)
    {
        // One notification per calendar day: a call at 14:30 after one at 09:00 on the same day
        // returns false and records no event.
        if (_userNotifiedAtDates.Contains(notificationDate.Date))
        {
            return false;
        }

        Apply(new UserNotifiedV1(Id, _userId, DateOnly.ExtractFromDatetime(notificationDate)));

        return true;
    }

    private void When(UserNotifiedV1 userNotified)
    {
        _userNotifiedAtDates.Add(userNotified.NotificationDate.Date);
    }

    public void MarkReviewPrompted(DateTime promptDate, string deviceUuid, string appPlatform)
    {
        // Per device, a prompt time at or before the stored one is ignored; the first prompt for a
        // device always records.
        if (_mobileReviewPromptDates.TryGetValue(deviceUuid, out var currentPromptDate) && currentPromptDate >= promptDate)
        {
            return;
        }

        Apply(new ReviewPromptLoggedV1(Id, _userId, promptDate, deviceUuid, appPlatform));
    }

    private void When(ReviewPromptLoggedV1 reviewPromptLogged)
    {
        // An event with a null or empty device id stays in the stream but leaves the map
        // unchanged.
        if (!string.IsNullOrEmpty(reviewPromptLogged.DeviceUuid))
        {
            _mobileReviewPromptDates[reviewPromptLogged.DeviceUuid] = reviewPromptLogged.PromptDate;
        }
    }

    public void Archive()
    {
        UserEngagementArchivedV1.UserEngagementPrompt prompt() =>
            _prompt is null ? null : new UserEngagementArchivedV1.UserEngagementPrompt(
                _prompt.Id,
                _userId,
                _prompt.IsEnabled,
                _prompt.GetSnoozedUntil(),
                Id,
                _prompt.PromptDate
            );

        // Latest notified day, or null when there is none; the guard avoids calling Max on an
        // empty set.
        var lastNotifiedAt = _userNotifiedAtDates.Count > 0 ? (DateTime?)_userNotifiedAtDates.Max() : null;
        DateOnly? promptDate = _prompt?.PromptDate;

        // Keeps only pending notifications: not removed, dated after the last notified day, and
        // not before the current prompt date. For example, with the last notification on day 5 and
        // the prompt on day 7, a notification dated day 6 is dropped and one dated day 8 is kept.
        IReadOnlyCollection<UserEngagementArchivedV1.UserEngagementNotification> notifications() =>
            _notifications.Values
                .Where(x => !x.GetRemovedAt().HasValue)
                .Where(x => !lastNotifiedAt.HasValue || x.GetNotificationDate().ToDateTime() > lastNotifiedAt.Value) // Remove notifications that have already been notified to the user
                .Where(x => !promptDate.HasValue || x.GetNotificationDate() >= promptDate.Value) // Remove notifications prior to the current prompt date
                .Select(x => new UserEngagementArchivedV1.UserEngagementNotification(x.Id, Id, x.GetUserMobilizationMessage(), x.GetCategory(), _userId, x.GetChannel(), x.GetNotificationDate(), x.GetRemovedAt()))
                .ToList();

        // The snapshot records UnmutatedVersion and the id counter, and copies the review map and
        // notified days, so later changes to this aggregate do not alter the event.
        Apply(new UserEngagementArchivedV1(Id, UnmutatedVersion, _userId, _userLastActivityDate, _nextNotificationId, prompt(), new Dictionary<string, DateTime>(_mobileReviewPromptDates), notifications(), _userNotifiedAtDates.ToList()));
    }

    /// <summary>
    /// Restores all state from a snapshot. Each collection is cleared before refilling, so the
    /// snapshot replaces any state rebuilt from earlier events rather than merging with it; a null
    /// prompt stays null.
    /// </summary>
    public void When(UserEngagementArchivedV1 userEngagementArchived)
    {
        Id = userEngagementArchived.Id;
        _userId = userEngagementArchived.UserId;
        _userLastActivityDate = userEngagementArchived.UserLastActivityDate;
        _nextNotificationId = userEngagementArchived.NextNotificationId;

        var prompt = userEngagementArchived.Prompt;
        _prompt = prompt is not null ? new UserEngagementPrompt(prompt.Id, prompt.UserId, prompt.SnoozedUntil, prompt.EngagementId, prompt.IsEnabled, prompt.PromptDate, userEngagementArchived) : null;

        _mobileReviewPromptDates.Clear();
        foreach (var dictionary in userEngagementArchived.MobileReviewPromptDates)
        {
            _mobileReviewPromptDates.Add(dictionary.Key, dictionary.Value);
        }

        _notifications.Clear();
        foreach (var notification in userEngagementArchived.Notifications)
        {
            _notifications.Add(notification.Id, new UserEngagementNotification(
                                                    notification.Id,
                                                    notification.PromptId,
                                                    notification.Message,
                                                    notification.Category,
                                                    notification.UserId,
                                                    notification.Channel,
                                                    notification.NotificationDate,
                                                    notification.RemovedAt,
                                                    userEngagementArchived)
            );
        }

        _userNotifiedAtDates.Clear();
        foreach (var notification in userEngagementArchived.UserNotifiedAtDates)
        {
            _userNotifiedAtDates.Add(notification);
        }
    }
}

/// <summary>
/// Pairs the next prompt date with its category; as a Tuple it compares by value.
/// </summary>
internal sealed class InactivePrompt : Tuple<DateOnly, string>
{
    public InactivePrompt(DateOnly nextPromptDate, string category) : base(nextPromptDate, category)
    {
    }

    public DateOnly NextPromptDate => Item1;
    public string Category => Item2;
}
