/*
 * Aggregate command naming the program whose error is to be removed; TError is only a type
 * parameter and no value of it is stored.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using AgentModel;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Domain.Task.Commands;

internal class RemoveProgramError<TError>(ProgramName programName) : AggregateCommand
{
    public ProgramName ProgramName { get; } = programName;
}
