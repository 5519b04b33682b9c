/*
 * Contract for unlinking one program, identified by its name and execution order, from a task,
 * with success reported on a channel.
 */
using EditorModule.MessageSystem;

namespace TaskManager.Application;

using System.Threading.Tasks;

public interface IUnlinkProgramFromTaskService
{
    Task UnlinkBy(string programName, int programExecutionOrder, Guid taskComponentUId, IMessageChannel<SuccessfulResult> returnChannel);
}
