/*
 * Domain event reporting that the program at a given execution order was unlinked from a task.
 */
using AgentModel;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Domain.Task.Events;

internal sealed class ProgramUnlinked(Guid taskComponentUId, Guid taskUniqueId, ProgramName programName, int programExecutionOrder) : DomainEvent
{
    /// <summary>
    /// The property initializers throw ArgumentException when either id is Guid.Empty; the program
    /// name and the order are stored without checks.
    /// </summary>
    internal Guid TaskComponentUId { get; } = taskComponentUId != Guid.Empty
        ? taskComponentUId
        : throw new ArgumentException(null, nameof(taskComponentUId));

    internal Guid TaskUniqueId { get; } = taskUniqueId != Guid.Empty
        ? taskUniqueId
        : throw new ArgumentException(null, nameof(taskUniqueId));

    internal ProgramName ProgramName { get; } = programName;

    internal int ProgramExecutionOrder { get; } = programExecutionOrder;
}
