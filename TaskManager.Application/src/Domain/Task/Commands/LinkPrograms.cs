/*
 * Aggregate command that pairs program names with execution orders by position. The constructor
 * throws InvalidOperationException unless both arrays have the same length, so three names need
 * exactly three orders.
 */
using System.Collections.Immutable;
using System.Linq;
using AgentModel;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Domain.Task.Commands;

internal sealed class LinkPrograms : AggregateCommand
{
    internal ImmutableArray<ProgramName> ProgramNames { get; }

    public ImmutableArray<int> ProgramsExecutionOrder { get; }

    internal LinkPrograms(ImmutableArray<ProgramName> programNames, ImmutableArray<int> programsExecutionOrder)
    {
        if (programsExecutionOrder.Length != programNames.Count())
            throw new InvalidOperationException();

        ProgramNames = programNames;
        ProgramsExecutionOrder = programsExecutionOrder;
    }
}
