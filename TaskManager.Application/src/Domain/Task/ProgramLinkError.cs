/*
 * Immutable record that pairs a ProgramError with the program name and order position it concerns.
 * WithNewOrder keeps the error and name and replaces only the order.
 */
using System.Collections.Generic;

using AgentModel;

using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Domain.Task;

/// <summary>
/// Ошибки при привязке программ.
/// </summary>
internal sealed class ProgramLinkError : ValueObject<ProgramLinkError>
{
    internal ProgramLinkError(ProgramError error, ProgramName programName, int order)
    {
        Error = error;
        ProgramName = programName;
        Order = order;
    }

    internal ProgramError Error { get; }

    internal ProgramName ProgramName { get; }

    internal int Order { get; }

    internal ProgramLinkError WithNewOrder(int newOrder)
    {
        return new ProgramLinkError(Error, ProgramName, newOrder);
    }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        // All three fields feed the attribute sequence, so a renumbered error is a different
        // value.
        yield return ProgramName;
        yield return Error;
        yield return Order;
    }
}
