/*
 * Domain event reporting that one of a task's program links became valid.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Task.Events;

internal sealed class ProgramLinkBecomeValid : DomainEvent
{
    internal Guid TaskComponentUId { get; }
    
    internal Guid TaskUniqueId { get; }

    internal ProgramLink ProgramLink { get; }

    internal ProgramLinkBecomeValid(Guid taskComponentUId, Guid taskUniqueId, ProgramLink programLink)
    {
        // Both ids must be non-empty, the link's program name must not be blank and its order must
        // not be negative. Each violation throws ArgumentException naming the bad argument, so an
        // order of 0 passes but an order of -1 fails.
        if (taskComponentUId == Guid.Empty) throw new ArgumentException(null, nameof(taskComponentUId));
        if (taskUniqueId == Guid.Empty) throw new ArgumentException(null, nameof(taskUniqueId));
        if (string.IsNullOrWhiteSpace(programLink.ProgramName.Value)) throw new ArgumentException(null, nameof(programLink));
        if (int.IsNegative(programLink.Order)) throw new ArgumentException(null, nameof(programLink));
        
        TaskComponentUId = taskComponentUId;
        TaskUniqueId = taskUniqueId;
        ProgramLink = programLink;
    }
}
