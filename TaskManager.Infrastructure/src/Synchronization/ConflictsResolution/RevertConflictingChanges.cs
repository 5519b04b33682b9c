/*
 * Resolves a push conflict by running the revert-conflicting-changes phase on the pushed data. It
 * does so only when the push failed on a remote version change and the fetch succeeded with
 * changes. Resolve returns false when no revert is needed, and otherwise the success of the phase.
 * Both the decision and the revert are logged through LoggerMessage delegates.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Infrastructure.Synchronization.Phases;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;
using TaskManager.Infrastructure.Synchronization.Phases.RevertConflictingChanges;

namespace TaskManager.Infrastructure.Synchronization.ConflictsResolution;

public class RevertConflictingChanges : IResolvePushConflict
{
    private readonly IRevertConflictingChangesPhase _revertConflictingChangesPhase;
    private readonly ILogger _logger;

    public RevertConflictingChanges(ICreatePushConflictResolverLogger logger,
        IRevertConflictingChangesPhase revertConflictingChangesPhase)
    {
        this._logger = logger.Create();
        _revertConflictingChangesPhase = revertConflictingChangesPhase;
    }

    public bool Resolve(
        PhaseResult<IPushChangesData> pushLocalChangesResult,
        PhaseResult<StreamTypesRemoteChanges> fetchChangesResult,
        StateSynchronizationContext context)
    {
        // Starts as false, so a conflict that needs no revert is reported to the caller as
        // unresolved.
        var resolved = false;

        if (RevertRequired(pushLocalChangesResult, fetchChangesResult))
        {
            // The phase receives the push data, which the version-change check has already shown
            // to be non-null.
            var revertResult = _revertConflictingChangesPhase.Execute(pushLocalChangesResult.Data, context);
            resolved = revertResult.IsSuccessful;

            // Logged once the phase has run, whatever its IsSuccessful value.
            Log.LocalChangesReverted(_logger);
        }

        return resolved;
    }

    private bool RevertRequired(
        PhaseResult<IPushChangesData> pushLocalChangesResult,
        PhaseResult<StreamTypesRemoteChanges> fetchChangesResult)
    {
        var remoteVersionChanged = PushFailedBecauseRemoteVersionChanged(pushLocalChangesResult);
        var remoteChangesFetched = AnyRemoteChangesFetched(fetchChangesResult);

        // Both must hold. Example: a version conflict with a failed fetch gives false, and so does
        // a fetch with changes after a push that succeeded.
        var revertRequired = remoteVersionChanged && remoteChangesFetched;

        Log.RevertRequiredState(_logger, revertRequired, remoteVersionChanged, remoteChangesFetched);

        return revertRequired;
    }

    private static bool AnyRemoteChangesFetched(PhaseResult<StreamTypesRemoteChanges> fetchChangesResult)
    {
        // Data is read only when the fetch succeeded.
        return fetchChangesResult.IsSuccessful && fetchChangesResult.Data.HasAnyChanges();
    }

    private bool PushFailedBecauseRemoteVersionChanged(PhaseResult<IPushChangesData> result)
    {
        // Mirrors the policy's check: a failed push without data is not treated as a version
        // conflict.
        return !result.IsSuccessful && result.Data != null && result.Data.VersionChangedExceptionOccured;
    }

    private static class Log
    {
        private static readonly LogLevel RevertRequiredStateLevel = LogLevel.Debug;

        private static readonly Action<ILogger, Exception?> RevertRequiredMessage =
            LoggerMessage.Define(RevertRequiredStateLevel, new EventId(0, nameof(RevertRequiredState)), "Revert required");

        private static readonly Action<ILogger, bool, bool, Exception?> RevertNotRequiredMessage =
            LoggerMessage.Define<bool, bool>(
                RevertRequiredStateLevel, new EventId(0, nameof(RevertRequiredState)),
                "Revert not required, remoteVersionChanged: {remoteVersionChanged}, remoteChangesFetched: {remoteChangesFetched}");

        /// <summary>
        /// Writes one of two messages under the same event name. A plain message appears when a
        /// revert is needed; when it is not, the message carries both flags, showing which
        /// condition failed.
        /// </summary>
        public static void RevertRequiredState(ILogger logger, bool revertRequired, bool remoteVersionChanged,
            bool remoteChangesFetched)
        {
            if (logger.IsEnabled(RevertRequiredStateLevel))
            {
                if (revertRequired)
                    RevertRequiredMessage(logger, null);
                else
                    RevertNotRequiredMessage(logger, remoteVersionChanged, remoteChangesFetched, null);
            }
        }

        /// <summary>
        /// Defined at Trace level without an IsEnabled check of its own. The delegate from
        /// LoggerMessage.Define checks the level itself.
        /// </summary>
        private static readonly Action<ILogger, Exception?> LocalChangesRevertedMessage = LoggerMessage.Define(
            LogLevel.Trace, new EventId(0, nameof(LocalChangesReverted)),
            "Local changes reverted"
        );

        public static void LocalChangesReverted(ILogger logger)
        {
            LocalChangesRevertedMessage(logger, null);
        }
    }
}
