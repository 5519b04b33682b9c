/*
 * Supplies the source id and device that CommandsBus stamps onto unsourced commands.
 */
using TaskManager.Common;

namespace TaskManager.EventSourcing.Commands
{
    public interface ICommandSource
    {
        string SourceId { get; }
        DeviceId DeviceId { get; }
    }
}
