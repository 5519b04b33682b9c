/*
 * Domain event reporting that an error was removed from a named program of a task, together with
 * the task's last remaining link error.
 */
using System.Text.Json.Serialization;
using AgentModel;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Domain.Task.Events;

internal class ProgramErrorRemoved : DomainEvent
{
    public Guid TaskComponentUId { get; }

    public Guid TaskUniqueId { get; }
    
    internal ProgramName ProgramName { get; }
    
    public ProgramLinkError LastError { get; }

    /// <summary>
    /// Takes the unique id before the component id, the reverse of the order of the properties, so
    /// callers must pass the arguments in this order.
    /// </summary>
    public ProgramErrorRemoved(Guid taskUniqueId, Guid taskComponentUId, ProgramName programName, ProgramLinkError lastError)
    {
        TaskUniqueId = taskUniqueId;
        TaskComponentUId = taskComponentUId;
        ProgramName = programName;
        LastError = lastError;
    }
}
