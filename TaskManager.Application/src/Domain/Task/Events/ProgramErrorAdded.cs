/*
 * Domain event reporting an error added for a program of a task. It carries the task's component
 * id and unique id, the program name, an error count and the error itself, all stored without
 * checks.
 */
using System.Text.Json.Serialization;
using AgentModel;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Domain.Task.Events;

internal sealed class ProgramErrorAdded(
    Guid taskComponentUId,
    Guid taskUniqueId,
    ProgramName invalidProgramName,
    int errorCount,
    ProgramError error)
    : DomainEvent
{
    public Guid TaskComponentUId { get; } = taskComponentUId;

    public Guid TaskUniqueId { get; } = taskUniqueId;

    public ProgramName InvalidProgramName { get; } = invalidProgramName;

    public int ErrorCount { get; } = errorCount;

    public ProgramError Error { get; } = error;
}
