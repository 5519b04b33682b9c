/*
 * Domain event carrying both the previous and the new name of a renamed program; the constructor
 * sets both together.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Program.Events;

internal sealed class ProgramRenamed : DomainEvent
{
    internal ProgramName OldName { get; }

    internal ProgramName NewName { get; }

    internal ProgramRenamed(ProgramName oldName, ProgramName newName)
    {
        OldName = oldName;
        NewName = newName;
    }
}
