/*
 * Runs each injected synchronization effects broadcaster in turn, isolating each call so that one
 * broadcaster's exception is logged as a warning and the rest still run. The logger category is
 * "Synchronization.Effects", and the warning goes through a precompiled LoggerMessage delegate.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Synchronization.Effects;

public class SynchronizationEffectsRegistry : ISynchronizationEffectsRegistry
{
    private readonly IEnumerable<IBroadcastSynchronizationEffects> _effectsBroadcasters;
    private readonly ILogger _logger;

    public SynchronizationEffectsRegistry(
        ILoggerFactory loggerFactory,
        IEnumerable<IBroadcastSynchronizationEffects> effectsBroadcasters)
    {
        _logger = loggerFactory.CreateLogger("Synchronization.Effects");
        _effectsBroadcasters = effectsBroadcasters;
    }

    public void BroadcastEffects()
    {
        foreach (var effectsBroadcaster in _effectsBroadcasters)
        {
            // Broadcast order follows the order of the injected sequence, and an exception from a
            // broadcaster never reaches the caller of BroadcastEffects.
            try
            {
                effectsBroadcaster.Broadcast();
            }
            catch (Exception e)
            {
                Log.BroadcastingEffectsFailed(_logger, effectsBroadcaster, e);
            }
        }
    }

    private static class Log
    {
        public static void BroadcastingEffectsFailed(
            ILogger logger,
            IBroadcastSynchronizationEffects effectsBroadcaster,
            Exception exception)
        {
            // Only the broadcaster's runtime type name is logged, together with the exception.
            _broadcastingEffectsFailedMessage(logger, effectsBroadcaster.GetType().Name, exception);
        }

        private static readonly Action<ILogger, string, Exception> _broadcastingEffectsFailedMessage = LoggerMessage.Define<string>(
            LogLevel.Warning, new EventId(0, nameof(BroadcastingEffectsFailed)),
            "An error occured while broadcasting synchronization effects by {broadcaster}");
    }
}
