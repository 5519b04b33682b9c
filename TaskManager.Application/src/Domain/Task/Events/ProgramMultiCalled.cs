using AgentModel;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Domain.Task.Events;

/// <summary>
/// Raised when the same program is called more than once within one task.
/// </summary>
internal class ProgramMultiCalled : DomainEvent
{
    internal Guid TaskComponentUId { get; }

    internal Guid TaskUniqueId { get; }
    
    internal ProgramName ProgramName { get; }

    public ProgramMultiCalled(Guid taskComponentUId, Guid taskUniqueId, ProgramName programName)
    {
        TaskComponentUId = taskComponentUId;
        TaskUniqueId = taskUniqueId;
        ProgramName = programName;
    }
}
