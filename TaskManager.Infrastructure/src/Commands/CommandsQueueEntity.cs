/*
 * Holds one queued command as a stored record: the serialized command text in Data, the user and
 * source that issued it, and timestamps and flags for its execution, commit, removal, reversal and
 * error state. The constructor fills only the fields known when the command is queued, and
 * AttemptId starts at 0.
 */
using System;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Commands
{
    public class CommandsQueueEntity
    {
        public CommandsQueueEntity(string userId, string sourceId, DeviceId sourceDeviceId, string data, DateTime createdAt, long? sourceCommandId, bool removeDuringReversal)
        {
            UserId = userId;
            Data = data;
            CreatedAt = createdAt;
            SourceCommandId = sourceCommandId;
            RemoveDuringReversal = removeDuringReversal;
            AttemptId = 0;
            SourceId = sourceId;
            SourceDeviceId = sourceDeviceId;
        }

        public string UserId { get; protected set; }

        /// <summary>
        /// The constructor never assigns Id, so it is 0 on a new instance until something with
        /// access to the protected setter assigns it.
        /// </summary>
        public long Id { get; protected set; }

        public string SourceId { get; protected set; }

        public DeviceId SourceDeviceId { get; protected set; }

        public string Data { get; protected set; }

        public int AttemptId { get; protected set; }

        public DateTime CreatedAt { get; set; }

        public DateTime? ExecutedAt { get; protected set; }

        public DateTime? CommittedAt { get; set; }

        public DateTime? RemovedAt { get; set; }

        public CommandGroupId GroupId { get; protected set; }

        public long? SourceCommandId { get; protected set; }

        public bool RemoveDuringReversal { get; set; }

        public bool Errored { get; protected set; }
    }
}
