/*
 * Declares the revert phase. It takes IPushChangesData, the type the push phase returns, plus the
 * shared context, and returns a non-generic PhaseResult.
 */
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

namespace TaskManager.Infrastructure.Synchronization.Phases.RevertConflictingChanges;

public interface IRevertConflictingChangesPhase
{
    PhaseResult Execute(IPushChangesData data, StateSynchronizationContext context);
}
