/*
 * Rebuilds an ICommand from its serialized text plus the metadata stored beside it: id, attempt,
 * source id, source device, group, a reversal-removal flag and its event streams. The shorter
 * overload passes Array.Empty, so implementations never receive null events through that path.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Commands;

public interface IDeserializeCommand
{
    ICommand Deserialize(
        string serializedData,
        long id,
        int attemptId,
        string sourceId,
        DeviceId sourceDeviceId,
        CommandGroupId groupId,
        bool removeDuringReversal,
        IReadOnlyCollection<CommandEventsStream> commandEvents);

    /// <summary>
    /// The same for a command that produced no events yet.
    /// </summary>
    ICommand Deserialize(string serializedData, long id, int attemptId, string sourceId, DeviceId sourceDeviceId,
        CommandGroupId groupId, bool removeDuringReversal)
        => Deserialize(serializedData, id, attemptId, sourceId, sourceDeviceId, groupId, removeDuringReversal, Array.Empty<CommandEventsStream>());
}
