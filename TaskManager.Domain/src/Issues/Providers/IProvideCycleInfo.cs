/*
 * Exposes the id of the cycle an issue belongs to, if any.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideCycleInfo
{
    Id<Cycle>? CycleId { get; }
}
