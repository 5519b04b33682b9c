using System.Collections.Generic;
using Newtonsoft.Json;
using TaskManager.Common;

namespace TaskManager.EventSourcing.Commands
{
    /// <summary>
    /// Every member except SourceDeviceId is excluded from JSON, so the device id is serialized
    /// with the command.
    /// </summary>
    public interface ICommand
    {
        [JsonIgnore]
        string SourceId { get; }

        [JsonIgnore]
        long CommandId { get; }

        [JsonIgnore]
        int AttemptId { get; }

        [JsonIgnore]
        IEnumerable<CommandEventsStream> ProducedEvents { get; }

        [JsonIgnore]
        CommandGroupId GroupId { get; }

        DeviceId SourceDeviceId { get; }

        /// <summary>
        /// Transient commands say whether they are removed on reversal; any other command is not.
        /// </summary>
        [JsonIgnore]
        bool RemoveDuringReversal => false;
    }
}
