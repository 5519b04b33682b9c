/*
 * Immutable link from a program name to an order position. WithNewOrder returns a copy with only
 * the order replaced.
 */
using System.Collections.Generic;

using AgentModel;

using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Domain.Task;

public sealed class ProgramLink : ValueObject<ProgramLink>
{
    internal ProgramLink(ProgramName programName, int order)
    {
        ProgramName = programName;
        Order = order;
    }

    internal ProgramName ProgramName { get; }
    internal int Order { get; }

    internal ProgramLink WithNewOrder(int order) => new(ProgramName, order);

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        // Name and order both feed the attribute sequence, so one program at two orders yields two
        // distinct links.
        yield return ProgramName;
        yield return Order;
    }

    public override string ToString() =>
        $"{nameof(ProgramLink)} [{nameof(ProgramName)}={ProgramName}, {nameof(Order)}={Order}]";
}
