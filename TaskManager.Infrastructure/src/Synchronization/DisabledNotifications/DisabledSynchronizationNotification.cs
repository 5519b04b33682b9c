/*
 * An immutable value for one disabled-synchronization incident: the user and incident ids, when it
 * was created, and the CSV text that DisabledNotificationsDatabaseStore.Peek builds from the
 * failed commands.
 */
using System;

namespace TaskManager.Infrastructure.Synchronization.DisabledNotifications
{
    public class DisabledSynchronizationNotification
    {
        public string UserId { get; }

        public string IncidentId { get; }

        public DateTime CreatedAt { get; }

        public string Data { get; }

        public DisabledSynchronizationNotification(string userId, string incidentId, DateTime createdAt, string data)
        {
            UserId = userId;
            IncidentId = incidentId;
            CreatedAt = createdAt;
            Data = data;
        }
    }
}
