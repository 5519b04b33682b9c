/*
 * Aggregate command listing the program links to remove from a task.
 */
using System.Linq;
using AgentModel;
using FunctionalProgramming;

namespace TaskManager.Application.Domain.Task.Commands;

internal sealed class UnlinkPrograms : AggregateCommand
{
    internal FList<ProgramLink> ProgramLinks { get; }

    public UnlinkPrograms(FList<ProgramLink> programLinks)
    {
        // Rejects an empty list, any link with a negative order and any link with a blank program
        // name; each of these failures throws ArgumentException naming programLinks.
        if (!programLinks.Any())
            throw new ArgumentException(null, nameof(programLinks));

        if (programLinks.Any(l => int.IsNegative(l.Order)))
            throw new ArgumentException(null, nameof(programLinks));

        if (programLinks.Any(l => string.IsNullOrWhiteSpace(l.ProgramName.Value)))
            throw new ArgumentException(null, nameof(programLinks));

        ProgramLinks = programLinks;
    }
}
