/*
 * Registry exposing one synchronous, parameterless BroadcastEffects call.
 */
namespace TaskManager.Infrastructure.Synchronization.Effects;

public interface ISynchronizationEffectsRegistry
{
    void BroadcastEffects();
}
