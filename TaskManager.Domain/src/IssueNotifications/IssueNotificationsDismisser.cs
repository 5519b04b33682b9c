/*
 * Chooses which notifications to dismiss: those of the requested types or explicit ids. On the
 * user's own action the selection widens to related comment, ping, requester and reaction
 * notifications. The result is a distinct id list.
 */
using TaskManager.Common;
using TaskManager.Common.Extensions.Enum;

namespace TaskManager.Domain.IssueNotifications;

public class IssueNotificationsDismisser
{
    public DismissedNotificationsIds SelectNotificationsToDismiss(IReadOnlyDictionary<Id<IssueNotification>, IssueNotification> notifications, DismissalAction dismissalAction,
        params IssueNotificationType[] types)
    {
        return SelectNotificationsToDismiss(notifications, dismissalAction, Array.Empty<Id<IssueNotification>>(), types);
    }

    public DismissedNotificationsIds SelectNotificationsToDismiss(IReadOnlyDictionary<Id<IssueNotification>, IssueNotification> notifications, DismissalAction dismissalAction,
        IEnumerable<Id<IssueNotification>> explicitlySelectedNotifications, params IssueNotificationType[] types)
    {
        // Type matches and explicit ids are merged, then deduplicated by Id. Explicit ids absent
        // from the dictionary are ignored because the filter walks the dictionary.
        List<IssueNotification> selectedNotificationsToDismiss =
        [
            .. notifications
                .Values
                .Where(x => x.Type.In(types))
                .Union(notifications.Where(x => explicitlySelectedNotifications.Contains(x.Key)).Select(x => x.Value))
                .DistinctBy(x => x.Id)
        ];

        // Overlaid notifications are sought only when something was selected, so an empty
        // selection yields an empty list.
        if (selectedNotificationsToDismiss.Any())
        {
            selectedNotificationsToDismiss.AddRange(SelectOverlaidNotifications(notifications, dismissalAction, selectedNotificationsToDismiss));
        }

        // Overlaid items can repeat ones already selected; the final Distinct on ids removes those
        // duplicates.
        return new DismissedNotificationsIds(selectedNotificationsToDismiss.Select(x => x.Id).Distinct());
    }

    public DismissedNotificationsIds SelectAll(Dictionary<Id<IssueNotification>, IssueNotification> currentNotifications)
    {
        return new DismissedNotificationsIds(currentNotifications.Keys);
    }

    private static IReadOnlyCollection<IssueNotification> SelectOverlaidNotifications(IReadOnlyDictionary<Id<IssueNotification>, IssueNotification> notifications,
        DismissalAction dismissalAction, List<IssueNotification> requestedNotifications)
    {
        // If every requested notification is a comment reaction, nothing is added. For example,
        // dismissing only CommentReactionAdded items returns just those, while adding one
        // ManualPingReceived item on an own action pulls in every comment, ping, requester and
        // reaction notification.
        if (requestedNotifications.Where(x => !x.Type.In(IssueNotificationType.CommentReactionAdded)).ToList().Any() is false)
        {
            return Array.Empty<IssueNotification>();
        }

        if (dismissalAction.IsOwnAction is false)
        {
            return Array.Empty<IssueNotification>();
        }

        IEnumerable<IssueNotification> selectedNotifications =
            notifications.Values.Where(x => x.Type.In(IssueNotificationType.CommentReceived, IssueNotificationType.ManualPingReceived, IssueNotificationType.UserSetAsRequester, IssueNotificationType.CommentReactionAdded));

        return selectedNotifications.ToArray();
    }
}
