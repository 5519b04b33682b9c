/*
 * Domain event carrying the name of a program that could not be found.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Program.Events;

internal sealed class ProgramNotFound : DomainEvent
{
    internal ProgramName ProgramName { get; }

    internal ProgramNotFound(ProgramName programName)
    {
        ProgramName = programName;
    }
}
