/*
 * Declares the push phase, which runs against the shared context and returns IPushChangesData
 * inside a PhaseResult.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

public interface IPushChangesPhase
{
    PhaseResult<IPushChangesData> Execute(StateSynchronizationContext context);
}
