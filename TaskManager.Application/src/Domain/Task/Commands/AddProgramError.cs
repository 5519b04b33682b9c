/*
 * Aggregate command asking for the given error to be recorded against the named program.
 */
using AgentModel;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Domain.Task.Commands;

internal sealed class AddProgramError(ProgramName programName, ProgramError error) : AggregateCommand
{
    public ProgramName ProgramName { get; } = programName;

    public ProgramError Error { get; } = error;
}
