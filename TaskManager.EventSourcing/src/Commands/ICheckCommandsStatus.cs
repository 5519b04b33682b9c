/*
 * Reports a CommandInfo, pairing a command id with its CommandStatus, for given ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TaskManager.EventSourcing.Commands
{
    public interface ICheckCommandsStatus
    {
        Task<IReadOnlyCollection<CommandInfo>> CheckCommandStatus(IEnumerable<string> commandIds);
    }
}
