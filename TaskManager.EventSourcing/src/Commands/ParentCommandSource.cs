/*
 * Builds a command source from an existing command, keeping its device id and fixing the source id
 * to "user".
 */
using TaskManager.Common;

namespace TaskManager.EventSourcing.Commands
{
    public class ParentCommandSource : ICommandSource
    {
        public ParentCommandSource(ICommand command)
        {
            SourceId = "user";
            DeviceId = command.SourceDeviceId;
        }

        public string SourceId { get; }

        public DeviceId DeviceId { get; }
    }
}
