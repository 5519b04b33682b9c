/*
 * Rolls back local changes after a push ran into a version conflict. Execute fails early if the
 * profile has no credentials or if the push data reports no version-changed exception. Otherwise
 * it asks the reversal service to revert, passing the context's termination token, and a false
 * return yields Error. After a successful revert it notifies the commands-queue monitor for the
 * user. It returns Success only if no uncommitted command remains; otherwise it returns Error.
 */
using TaskManager.Application;
using TaskManager.Infrastructure.Commands;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

namespace TaskManager.Infrastructure.Synchronization.Phases.RevertConflictingChanges
{
    using System;
    using Microsoft.Extensions.Logging;

    public class RevertConflictingChangesPhase : IRevertConflictingChangesPhase
    {
        private readonly ILogger _logger;

        private readonly UserProfile _profile;

        private readonly IRevertChanges _changesReversalService;

        private readonly IPeekUncommittedCommands _uncommittedCommands;

        private readonly IObserveCommandsQueues<Id<User>> _commandsQueuesMonitor;

        public RevertConflictingChangesPhase(
            ICreateChangesReversalPhaseLogger loggerFactory, 
            IRevertChanges changesReversalService,
            IObserveCommandsQueues<Id<User>> commandsQueuesMonitor,
            UserProfile profile,
            IPeekUncommittedCommands uncommittedCommands)
        {            
            _changesReversalService = changesReversalService;
            _commandsQueuesMonitor = commandsQueuesMonitor;            
            _profile = profile;

            _uncommittedCommands = uncommittedCommands;
            // The logger comes from the injected factory rather than being injected directly.
            _logger = loggerFactory.Create();
        }

        public PhaseResult Execute(IPushChangesData data, StateSynchronizationContext context)
        {
            // The null-conditional check also treats a null profile as logged out, which is why
            // later steps can dereference _profile freely.
            if (_profile?.HasCredentials != true)
            {
                Log.UserLoggedOut(_logger);
                return PhaseResult.Failed();
            }

            // Null data is handled the same as data without a conflict: the phase only runs when a
            // version conflict was recorded.
            if (data == null || !data.VersionChangedExceptionOccured)
            {
                Log.NoChangedVersionProvided(_logger, _profile);
                return PhaseResult.Failed();
            }

            Log.RevertingCommandsStarted(_logger);            
            if (!_changesReversalService.RevertNotConsentedChanges(context.TerminationToken))
            {
                Log.RevertFailed(_logger, _profile);
                return PhaseResult.Error();
            }

            // The notification is sent before the final check, so observers learn of the queue
            // change even when the phase then returns Error.
            _commandsQueuesMonitor.NotifyChanged(_profile.UserId);            
            Log.CommandsReverted(_logger);

            // Any command still waiting after the revert means the queue was not fully cleared,
            // and that is reported as Error rather than Success.
            return _uncommittedCommands.Peek() != null ? PhaseResult.Error() : PhaseResult.Success();
        }

        /// <summary>
        /// Each message template is compiled once into a cached LoggerMessage delegate. Every event
        /// uses id 0, and the method name passed as the EventId name tells them apart.
        /// </summary>
        private static class Log
        {
            private static readonly Action<ILogger, Exception> _userLoggedOutMessage =
                LoggerMessage.Define(LogLevel.Debug, new EventId(0, nameof(UserLoggedOut)), "User logged out, returning");

            public static void UserLoggedOut(ILogger logger)
            {
                _userLoggedOutMessage(logger, null);
            }

            private static readonly Action<ILogger, string, Exception> _noChangedVersionProvidedMessage =
                LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, nameof(NoChangedVersionProvided)), "Cannot revert commands for user {userId} without version changed info");

            public static void NoChangedVersionProvided(ILogger logger, UserProfile userProfile)
            {
                // The user id is formatted to a string here to fill the {userId} placeholder.
                _noChangedVersionProvidedMessage(logger, userProfile.UserId.ToString(), null);
            }

            private static readonly Action<ILogger, Exception> _revertingCommandsStartedMessage =
                LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(RevertingCommandsStarted)), "Reverting commands");

            public static void RevertingCommandsStarted(ILogger logger)
            {
                _revertingCommandsStartedMessage(logger, null);
            }

            private static readonly Action<ILogger, string, Exception> _revertFailedMessage =
                LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, nameof(RevertFailed)), "Commands reversal failed for user {userId}");

            public static void RevertFailed(ILogger logger, UserProfile profile)
            {
                _revertFailedMessage(logger, profile.UserId.ToString(), null);
            }

            private static readonly Action<ILogger, Exception> _commandsRevertedMessage =
                LoggerMessage.Define(LogLevel.Debug, new EventId(0, nameof(CommandsReverted)), "Commands reverted");

            public static void CommandsReverted(ILogger logger)
            {
                _commandsRevertedMessage(logger, null);
            }
        }
    }
}
