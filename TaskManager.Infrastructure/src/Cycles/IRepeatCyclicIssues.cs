/*
 * Repeats cyclic issues synchronously and takes a CancellationToken.
 */
using TaskManager.Domain;

namespace TaskManager.Infrastructure.Cycles;

public interface IRepeatCyclicIssues
{
    void Repeat(CancellationToken cancellationToken);
}
