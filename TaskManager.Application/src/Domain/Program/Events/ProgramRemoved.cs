/*
 * Domain event carrying the name of a program that was removed.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Program.Events;

internal sealed class ProgramRemoved : DomainEvent
{
    internal ProgramName Name { get; }

    internal ProgramRemoved(ProgramName name)
    {
        Name = name;
    }
}
