/*
 * Declares a parameterless, synchronous broadcast of synchronization effects.
 */
namespace TaskManager.Infrastructure.Synchronization.Effects;

public interface IBroadcastSynchronizationEffects
{
    void Broadcast();
}
