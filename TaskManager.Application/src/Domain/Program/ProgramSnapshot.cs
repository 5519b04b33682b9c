/*
 * Snapshot of a program's state, which is just its name.
 */
using System.Text.Json.Serialization;

namespace TaskManager.Application.Domain.Program;

internal sealed class ProgramSnapshot(ProgramName name)
{
    internal ProgramName Name { get; } = name;
}
