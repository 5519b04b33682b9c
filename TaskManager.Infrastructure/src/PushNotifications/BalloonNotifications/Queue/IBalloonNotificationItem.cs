/*
 * Describes a queued balloon notification by its numeric id, data id string, BalloonType and
 * creation DateTime.
 */
using System;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

public interface IBalloonNotificationItem
{
    long Id { get; }

    string NotificationDataId { get; }

    BalloonType NotificationType { get; }

    DateTime CreatedAt { get; }
}
