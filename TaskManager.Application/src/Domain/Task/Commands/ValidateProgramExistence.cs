/*
 * Aggregate command listing the program names whose existence should be checked.
 */
using AgentModel;
using FunctionalProgramming;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Domain.Task.Commands;

internal class ValidateProgramExistence(FList<ProgramName> programNames) : AggregateCommand
{
    internal FList<ProgramName> ProgramNames { get; } = programNames;
}
