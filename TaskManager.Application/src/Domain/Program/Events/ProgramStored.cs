/*
 * Domain event carrying the name of a program that was stored.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Program.Events;

internal sealed class ProgramStored : DomainEvent
{
    internal ProgramName ProgramName { get; }

    internal ProgramStored(ProgramName programName)
    {
        ProgramName = programName;
    }
}
