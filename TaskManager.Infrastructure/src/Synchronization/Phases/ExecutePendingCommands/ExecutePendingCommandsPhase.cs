/*
 * Drains a user's pending command queue one command at a time: it runs each command, publishes the
 * events it stored and takes it out of the queue. Execute first asks the profile handling strategy
 * whether the profile may run commands. Then, for each peeked command, it assigns an execution
 * group, runs the command with a fresh CommandEventsTracker, passes the tracked events to the
 * domain event observers to apply and accept, and dequeues the command under its group id. On
 * failure the tracked events are attached to the command and reverted through IRevertChanges, and
 * the command is removed as errored. Cancellation is checked between commands, and the nested Log
 * class holds the precompiled log messages.
 */
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using IObserveCommandsQueues = TaskManager.Infrastructure.Commands.IObserveCommandsQueues<TaskManager.Common.Id<TaskManager.Domain.Users.User>>;
using System.Diagnostics;
using System.Reflection;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Extensions.Exceptions;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Infrastructure.Commands;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public partial class ExecutePendingCommandsPhase : IExecutePendingCommandsPhase
{
    /// <summary>
    /// Name of the tracing activity started around each single command execution.
    /// </summary>
    private const string ActivityName = "command-execution";
    /// <summary>
    /// Passing this attempt count only logs an error; the command is still executed.
    /// </summary>
    private const int MaxAttempts = 100;
    /// <summary>
    /// Largest number of commands that share one automatically assigned execution group; read by
    /// CommandExecutionGroupAssigner.
    /// </summary>
    private const int CommandsGroupSize = 49;

    private readonly ILogger _logger;
    private readonly IExecuteCommand _commandExecutor;
    private readonly IRevertChanges _changesReversalService;
    private readonly IPendingCommandsQueue _pendingCommandsQueues;
    private readonly ICreateCommandDomainEventsObserversRegistry _eventsObserversFactory;
    private readonly INotifyWhenCommandExecutionFails _failedCommandExecutionObserver;
    private readonly UserProfile _profile;
    private readonly IObserveCommandsQueues _commandsQueueObserver;
    private readonly IEventStreamMappersRegistry _mappersRegistry;

    /// <summary>
    /// The logger is created once here through the factory and is shared by every run of this
    /// instance.
    /// </summary>
    public ExecutePendingCommandsPhase(
        ICreateExecutePendingCommandsPhaseLogger loggerFactory,
        IPendingCommandsQueue pendingCommandsQueues,
        IExecuteCommand commandExecutor,
        IRevertChanges changesReversalService,
        ICreateCommandDomainEventsObserversRegistry eventsObserversFactory,
        INotifyWhenCommandExecutionFails failedCommandExecutionObserver,
        UserProfile profile,
        IObserveCommandsQueues commandsQueueObserver,
        IEventStreamMappersRegistry mappersRegistry)
    {
        _logger = loggerFactory.Create();
        _eventsObserversFactory = eventsObserversFactory;
        _commandExecutor = commandExecutor;
        _changesReversalService = changesReversalService;
        _failedCommandExecutionObserver = failedCommandExecutionObserver;
        _profile = profile;
        _commandsQueueObserver = commandsQueueObserver;
        _mappersRegistry = mappersRegistry;
        _pendingCommandsQueues = pendingCommandsQueues;
    }

    #region Execute

    /// <summary>
    /// Runs every command now in the queue and reports which succeeded and which failed. It returns
    /// Success when the queue is empty or the profile is not allowed. It returns Cancelled as soon
    /// as the context asks for cancellation after a command.
    /// </summary>
    public PhaseResult<IExecutePendingCommandsData> Execute(IProfileHandlingStrategy profileHandlingStrategy,
        StateSynchronizationContext context)
    {
        // When the strategy rejects the profile, nothing runs. If the queue still holds a command,
        // the queue observer is told that this user's queue changed, and an empty result is
        // returned as a success.
        if (!profileHandlingStrategy.IsAllowed(_profile))
        {
            Log.UninitializedUserProfile(_logger, _profile.UserId);
            // Peek returning default means the queue is empty; the same test ends the main loop.
            if (_pendingCommandsQueues.Peek() != default!)
            {
                _commandsQueueObserver.NotifyChanged(_profile.UserId);
            }
            return Success(ExecutePendingCommandsPhaseResult.NoCommandsExecuted());
        }

        // A new assigner for each run, so automatic grouping restarts with a fresh id every time
        // Execute is called.
        IAssignCommandExecutionGroupId executionGroupAssigner = new CommandExecutionGroupAssigner();
        // The observation tagged with the user id covers the whole run and ends when the loop
        // finishes or returns.
        using (ExecutePendingCommandsEventsSource.Instance.Observe("userId", _profile.UserId))
        {
            Log.ExecuteCommandsStarted(_logger);
            
            ICommand command = default!;
            // Remember what was processed for caller
            List<(ICommand command, bool wasFailed)> failedCommands = new ();
            // Each failed entry carries a flag: true for errors handled by HandleCommandError,
            // false for version conflicts or failed reapplication on a retried command.
            // succeededCommand collects both dequeued commands and transient commands removed
            // without events.
            List<ICommand> succeededCommand = new ();
            
            // Each path inside the loop takes the peeked command out of the queue through Remove,
            // Dequeue or RemoveErrored, which lets the next Peek reach the following command.
            while ((command = _pendingCommandsQueues.Peek()) != default!)
            {
                // The group id is taken before execution, so a command that later fails still
                // counts toward the current automatic group.
                var commandGroupId = executionGroupAssigner.AssignGroupId(command);
                Log.CommandPeeked(_logger, command);

                {
                    // The logging scope, the activity and the observers registry are disposed at
                    // the end of this block, before the cancellation check.
                    using var commandScope = _logger.BeginScope(new { commandId = command.CommandId, });
                    using var executionScope = ActivityScope.Start(ActivityName);
                    using var domainEventsObservers = _eventsObserversFactory.Create(command);
                    // The executor reports each stored event to this tracker, and a new tracker is
                    // made per command, so events from different commands never mix.
                    var trackCommand = new CommandEventsTracker(_mappersRegistry.GetAll());
                    try
                    {
                        // AttemptId is carried by the command, and this class never changes it.
                        if (command.AttemptId > MaxAttempts)
                        {
                            Log.DangerousCommandExecutionAttemptsReached(_logger, command.CommandId,
                                command.AttemptId);
                        }

                        var eswCommand = Stopwatch.StartNew();
                        // The dynamic cast makes the executor's overload be chosen at run time
                        // from the command's concrete type.
                        _commandExecutor.Execute(trackCommand, (dynamic) command);

                        // These are the command's consolidated, ordered events, and the measured
                        // time includes building them.
                        var commandEvents = trackCommand.GetCommandEvents().Events;
                        eswCommand.Stop();
                        Log.CommandExecuted(_logger, command, eswCommand.Elapsed);

                        // Only transient commands flagged RemoveDuringReversal are dropped when
                        // they produce no events. Any other command with no events still goes
                        // through Apply, AcceptChanges and Dequeue with an empty list.
                        if (!commandEvents.Any() && CanBeRemovedWhenNoEventsProduced(command))
                        {
                            Log.RemovingCommandWithoutEvents(_logger, command);
                            _pendingCommandsQueues.Remove(command);
                            Log.CommandRemovedFromQueue(_logger);
                            succeededCommand.Add(command);
                            // continue jumps straight to the next Peek, so no cancellation check
                            // happens after a command removed this way.
                            continue;
                        }

                        // Observers apply before they accept; if either throws, the command is
                        // not dequeued, and the catch reverts and removes it as failed.
                        domainEventsObservers.Apply(commandEvents);
                        Log.EventsApplied(_logger, commandEvents);

                        domainEventsObservers.AcceptChanges(context);
                        Log.EventsAccepted(_logger);

                        // Dequeued only after the observers have accepted the changes, together
                        // with the group id assigned above.
                        _pendingCommandsQueues.Dequeue(command, commandGroupId);
                        succeededCommand.Add(command);
                        Log.CommandDequeued(_logger);
                    }
                    catch (Exception x)
                    {
                        // The switch matches on the unpacked exception, while HandleCommandError
                        // receives and logs the original one.
                        var exception = x.UnpackAggregateException();
                        // Holds whatever events were stored before the failure, so the revert
                        // undoes exactly those.
                        var commandEventsStreams = trackCommand.GetCommandEvents();

                        switch (exception)
                        {
                            // A first attempt (AttemptId zero or below) is handled as an ordinary
                            // error. A retried command is logged as a warning, reverted, removed
                            // and recorded as failed with the flag false.
                            case EventsStreamsVersionChanged streamVersionChanged:
                                if (command.AttemptId <= 0)
                                {
                                    HandleCommandError(x, command, commandEventsStreams);
                                }
                                else
                                {
                                    Log.OptimisticConcurrencyErrorOccured(_logger, command,
                                        streamVersionChanged);
                                    RevertCommandEvents(command, commandEventsStreams);
                                    RemoveErroredCommandFromQueue(command);
                                    failedCommands.Add((command, false));
                                }
                                break;
                            // Reverted and removed, but added to neither list, so the
                            // failed-commands observer never hears of it and the result does not
                            // report it.
                            case CommandOptimisticConcurrencyException commandOptimisticConcurrencyException:
                                Log.CommandOptimisticConcurrencyErrorOccured(_logger, command,
                                    commandOptimisticConcurrencyException);
                                RevertCommandEvents(command, commandEventsStreams);
                                RemoveErroredCommandFromQueue(command);
                                break;
                            // Same split as the version-change case: first attempts are ordinary
                            // errors, and retried commands are reverted, removed and recorded with
                            // the flag false, with the exception logged at Debug level.
                            case CannotChangeVersionWithoutEvents cannotChangeStreamWithoutEvents:
                                if (command.AttemptId <= 0)
                                {
                                    HandleCommandError(x, command, commandEventsStreams);
                                }
                                else
                                {
                                    Log.CommandChangesReapplicationFailed(_logger, command, cannotChangeStreamWithoutEvents);
                                    RevertCommandEvents(command, commandEventsStreams);
                                    RemoveErroredCommandFromQueue(command);
                                    failedCommands.Add((command, false));
                                }
                                break;
                            default:
                                // Any other exception is logged as an error and recorded with the
                                // flag true, and the command is reverted and removed.
                                HandleCommandError(x, command, commandEventsStreams);
                                break;
                        }
                    }
                }

                // Checked after each command. When cancelled, the result lists only the commands
                // handled so far, and the failed-commands observer is not notified.
                if (context.IsCancellationRequested)
                    return Cancelled(succeededCommand, failedCommands.Select(x => x.command).ToArray());
                
                // Local function that shares failedCommands with the loop; it records the command
                // before reverting and removing it.
                void HandleCommandError(Exception exception, ICommand command, CommandEventsStreams commandEventsStreams)
                {
                    Log.ErrorOccured(_logger, command, exception);
                    failedCommands.Add((command, true));
                    RevertCommandEvents(command, commandEventsStreams);
                    RemoveErroredCommandFromQueue(command);
                }
            }

            // All failed commands of the run are reported to the observer in one call, in the
            // order they failed.
            if (failedCommands.Any())
            {
                Log.PendingCommandsExecuted(_logger);
                _failedCommandExecutionObserver.Notify(failedCommands.Select(x => x.command).ToArray());
                Log.FailedCommandsObserverNotified(_logger);
            }

            Log.PendingCommandsExecuted(_logger);
            // Both lists are turned into result collections, and the flags are dropped from the
            // failed list.
            return Success(new ExecutePendingCommandsPhaseResult(succeededCommand,
                failedCommands.Select(x => x.command).ToArray()));
        }

        // True only for a transient command whose RemoveDuringReversal is true.
        [Pure]
        static bool CanBeRemovedWhenNoEventsProduced(ICommand command)
            => command is ITransientCommand { RemoveDuringReversal: true };
        
    }

    /// <summary>
    /// Overload that forbids running commands for an uninitialized profile.
    /// </summary>
    public PhaseResult<IExecutePendingCommandsData> Execute(StateSynchronizationContext stateSynchronizationContext)
        => Execute(UninitializedProfileHandlingStrategy.Forbid, stateSynchronizationContext);

    #endregion
    
    /// <summary>
    /// Removes a failed command through the queue's errored path, which is distinct from the Remove
    /// used for commands without events.
    /// </summary>
    private void RemoveErroredCommandFromQueue(ICommand command)
    {
        _pendingCommandsQueues.RemoveErrored(command);
        Log.CommandRemovedFromQueue(_logger);
    }

    /// <summary>
    /// When streams are available, the command's ProducedEvents is first set to the tracked streams
    /// that have events, so the reversal service sees what this run stored. With null, the command
    /// is reverted as it is.
    /// </summary>
    private void RevertCommandEvents(ICommand command,
        [CanBeNull] CommandEventsStreams commandEventsStreams)
    {
        if (commandEventsStreams != null)
        {
            command = SetCommandEvents(command, commandEventsStreams.StreamsWithEvents);
        }

        _changesReversalService.RevertCommandEvents(command);
        Log.CommandEventsReverted(_logger);
    }

    /// <summary>
    /// Looked up once on first use and cached for all later calls.
    /// </summary>
    private static PropertyInfo? _commandEventsPropertyInfo;

    /// <summary>
    /// Writes ProducedEvents on the given instance through reflection and returns that same
    /// instance. The command must be a Command, since PropertyInfo.SetValue throws TargetException
    /// for an object of another type.
    /// </summary>
    private static ICommand SetCommandEvents(ICommand command, IEnumerable<CommandEventsStream> events)
    {
        if (_commandEventsPropertyInfo is null)
        {
            _commandEventsPropertyInfo = typeof(Command).GetProperty(nameof(Command.ProducedEvents))!;
        }
        
        _commandEventsPropertyInfo.SetValue(command, events);
        return command;
    }

    /// <summary>
    /// Wraps the lists collected so far in a cancelled phase result.
    /// </summary>
    private PhaseResult<IExecutePendingCommandsData> Cancelled(IReadOnlyCollection<ICommand> succeeded,
        IReadOnlyCollection<ICommand> failed)
        => PhaseResult.Cancelled<IExecutePendingCommandsData>(new ExecutePendingCommandsPhaseResult(succeeded, failed));

    private PhaseResult<IExecutePendingCommandsData> Success(ExecutePendingCommandsPhaseResult data)
        => PhaseResult.Success<IExecutePendingCommandsData>(data);

    /// <summary>
    /// Each log message is built once with LoggerMessage.Define and reused, with an EventId of zero
    /// named after its method. Methods that compute arguments check IsEnabled first, so strings and
    /// counts are built only when the level is on.
    /// </summary>
    private static class Log
    {
        #region ExecuteCommandsStarted
        private static readonly Action<ILogger, Exception?> _executeCommandsStartedMessage = LoggerMessage.Define(
            LogLevel.Trace,
            new EventId(default, nameof(ExecuteCommandsStarted)),
            "Executing pending commands");

        public static void ExecuteCommandsStarted(ILogger logger)
        {
            _executeCommandsStartedMessage(logger, default);
        }
        #endregion

        #region CommandPeeked
        /// <summary>
        /// The same level field feeds both Define and the IsEnabled check, so changing it here
        /// keeps the two in step.
        /// </summary>
        private static readonly LogLevel _commandPeekedLevel = LogLevel.Debug;
        
        private static readonly Action<ILogger, string, string, Exception?> _commandPeekedMessage = LoggerMessage.Define<string, string>(
            _commandPeekedLevel,
            new EventId(default, nameof(CommandPeeked)),
            "Peeked command {commandType} with id: {commandId}");

        public static void CommandPeeked(ILogger logger, ICommand command)
        {
            // Avoid boxing, for some reason specifying methode will box anyway
            if (!logger.IsEnabled(_commandPeekedLevel))
            {
                return;
            }

            var commandType = command.GetType();
            _commandPeekedMessage(logger, commandType.Name, command.CommandId.ToString(), default);

        }
        #endregion

        #region CommandExecuted
        private static readonly LogLevel _commandExecutedLoggingLevel = LogLevel.Debug; 
        /// <summary>
        /// Elapsed time is logged as TotalMilliseconds, a fractional double.
        /// </summary>
        private static readonly Action<ILogger, string, double, Exception?> _commandExecutedMessage = LoggerMessage.Define<string, double>(
            _commandExecutedLoggingLevel, 
            new EventId(default, nameof(CommandExecuted)),
            "Command {commandId} has been executed in {took}ms");

        public static void CommandExecuted(ILogger logger, ICommand command, TimeSpan eswElapsed)
        {
            if (!logger.IsEnabled(_commandExecutedLoggingLevel))
            {
                return;
            }

            _commandExecutedMessage(logger, command.CommandId.ToString(), eswElapsed.TotalMilliseconds, default);
        }

        #endregion

        #region CommandDequeued
        private static readonly Action<ILogger, Exception?> _commandDequeuedMessage = LoggerMessage.Define(
            LogLevel.Debug, 
            new EventId(default, nameof(CommandDequeued)),
            "Command dequeued");

        public static void CommandDequeued(ILogger logger)
        {
            _commandDequeuedMessage(logger, default);
        }

        #endregion

        #region EventsApplied
        private static readonly LogLevel _eventsAppliedLoggingLevel = LogLevel.Debug; 
        private static readonly Action<ILogger, int, Exception?> _eventsAppliedMessage = LoggerMessage.Define<int>(
            _eventsAppliedLoggingLevel, 
            new EventId(default, nameof(EventsApplied)),
            "{eventsCount} command events has been applied by observers");

        public static void EventsApplied(ILogger logger, IEnumerable<IEvent> events)
        {
            // Avoid boxing, for some reason specifying methode will box anyway
            if (!logger.IsEnabled(_eventsAppliedLoggingLevel))
            {
                return;
            }

            // A null sequence logs 0, and Count enumerates the sequence once.
            _eventsAppliedMessage(logger, events?.Count() ?? 0, default);
        }
            
        #endregion

        #region EventsAccepted
        private static readonly Action<ILogger, Exception?> _eventsAcceptedMessage = LoggerMessage.Define(
            LogLevel.Debug, 
            new EventId(default, nameof(EventsAccepted)),
            "Changes caused by events has been accepted");

        public static void EventsAccepted(ILogger logger)
        {
            _eventsAcceptedMessage(logger, default);
        }
        #endregion

        #region OptimisticConcurrencyErrorOccured
        /// <summary>
        /// Logged at Warning with only the exception message, not the exception itself.
        /// </summary>
        private static readonly Action<ILogger, string, string, Exception?> _optimisticConcurrencyErrorOccuredMessage = LoggerMessage.Define<string, string>(
            LogLevel.Warning, 
            new EventId(default, nameof(OptimisticConcurrencyErrorOccured)),
            "Error while committing command {commandId}: {message}");

        public static void OptimisticConcurrencyErrorOccured(ILogger logger, ICommand command, EventsStreamsVersionChanged streamVersionChanged)
        {
            _optimisticConcurrencyErrorOccuredMessage(logger, command.CommandId.ToString(),
                streamVersionChanged.Message, default);
        }
        #endregion

        #region CommandChangesReapplicationFailed
        private static readonly LogLevel _commandChangesReapplicationFailedLoggingLevel = LogLevel.Debug;
        private static readonly Action<ILogger, string, string, Exception?> _commandChangesReapplicationFailedMessage = LoggerMessage.Define<string, string>(
            _commandChangesReapplicationFailedLoggingLevel, 
            new EventId(default, nameof(CommandChangesReapplicationFailed)),
            "Command {commandType} with id {commandId} reapplication failed");

        public static void CommandChangesReapplicationFailed(ILogger logger, ICommand command, CannotChangeVersionWithoutEvents cannotChangeStreamWithoutEvents)
        {
            if (!logger.IsEnabled(_commandChangesReapplicationFailedLoggingLevel))
            {
                return;
            }
            // The exception is passed as the log entry's exception, so its details go with the
            // message.
            _commandChangesReapplicationFailedMessage(logger, command.GetType().Name, command.CommandId.ToString(),
                cannotChangeStreamWithoutEvents);
        }
        #endregion

        #region ErrorOccured

        private static readonly Action<ILogger, string, string, string, Exception?> _errorOccuredMessage = LoggerMessage.Define<string, string, string>(
            LogLevel.Error, 
            new EventId(default, nameof(ErrorOccured)),
            "Error while executing command {commandId}, commandType {commandType}: {exceptionMessage}, removing command");

        public static void ErrorOccured(ILogger logger, ICommand command, Exception exception)
        {
            // Uses the full type name from ToString, unlike the short Name used in other messages,
            // and attaches the exception.
            _errorOccuredMessage(logger, command.CommandId.ToString(), command.GetType().ToString(),
                exception.Message, exception);
        }
        #endregion

        #region CommandEventsReverted
        private static readonly Action<ILogger, Exception?> _commandEventsRevertedMessage = LoggerMessage.Define(
            LogLevel.Debug,
            new EventId(default, nameof(CommandEventsReverted)), 
            "Command events reverted");
        public static void CommandEventsReverted(ILogger logger)
        {
            _commandEventsRevertedMessage(logger, default);
        }
        #endregion

        #region CommandRemovedFromQueue
        private static readonly Action<ILogger, Exception?> _commandRemovedFromQueueMessage = LoggerMessage.Define(
            LogLevel.Debug, 
            new EventId(default, nameof(CommandRemovedFromQueue)),
            "Command has been removed from queue");

        public static void CommandRemovedFromQueue(ILogger logger)
        {
            _commandRemovedFromQueueMessage(logger, default);
        }
        #endregion

        #region PendingCommandsExecuted

        private static readonly Action<ILogger, Exception?> _pendingCommandsExecutedMessage = LoggerMessage.Define(
            LogLevel.Debug, 
            new EventId(default, nameof(PendingCommandsExecuted)),
            "Pending commands executed");

        public static void PendingCommandsExecuted(ILogger logger)
        {
            _pendingCommandsExecutedMessage(logger, default);
        }
        #endregion

        #region FailedCommandsObserverNotified

        private static readonly Action<ILogger, Exception?> _failedCommandsNotificationsNotifiedMessage = LoggerMessage.Define(
            LogLevel.Debug, 
            new EventId(default, nameof(FailedCommandsObserverNotified)),
            "Notified about failed commands");

        public static void FailedCommandsObserverNotified(ILogger logger)
        {
            _failedCommandsNotificationsNotifiedMessage(logger, default);
        }
        #endregion

        #region UninitializedUserProfile
        /// <summary>
        /// The typed user id is passed to the message unchanged.
        /// </summary>
        private static readonly Action<ILogger, Id<User>, Exception?> _uninitializedUserProfileMessage = LoggerMessage.Define<Id<User>>(
            LogLevel.Debug, 
            new EventId(default, nameof(UninitializedUserProfile)),
            "User {userId} has uninitialized profile, skip commands execution");

        public static void UninitializedUserProfile(ILogger logger, Id<User> profileUserId)
        {
            _uninitializedUserProfileMessage(logger, profileUserId, default);
        }
        #endregion

        #region CommandOptimisticConcurrencyErrorOccured

        /// <summary>
        /// Logged at Debug with the exception attached.
        /// </summary>
        private static readonly Action<ILogger, string, Exception?> _commandOptimisticConcurrencyErrorOccuredMessage = LoggerMessage.Define<string>(
            LogLevel.Debug, 
            new EventId(default, nameof(CommandOptimisticConcurrencyErrorOccured)),
            "Command optimistic concurrency error occured for command {commandId}");

        public static void CommandOptimisticConcurrencyErrorOccured(ILogger logger, ICommand command, CommandOptimisticConcurrencyException  exception)
        {
            _commandOptimisticConcurrencyErrorOccuredMessage(logger, command.CommandId.ToString(), exception);
        }
        #endregion

        #region RemovingCommandWithoutEvents
        private static readonly LogLevel _removingCommandWithoutEventsLoggingLevel = LogLevel.Debug;
        private static readonly Action<ILogger, string, Exception?> _removingCommandWithoutEventsMessage = LoggerMessage.Define<string>(
            _removingCommandWithoutEventsLoggingLevel, 
            new EventId(default, nameof(RemovingCommandWithoutEvents)),
            "Command {CommandId} has produced no events, removing it from queue");

        public static void RemovingCommandWithoutEvents(ILogger logger, ICommand command)
        {
            // Avoid boxing, for some reason specifying methode will box anyway
            if (!logger.IsEnabled(_removingCommandWithoutEventsLoggingLevel))
            {
                return;
            }

            _removingCommandWithoutEventsMessage(logger, command.CommandId.ToString(), default);
        }
        #endregion

        #region DangerousCommandExecutionAttemptsReached

        /// <summary>
        /// Logged at Error, carrying the command id and the attempt count reached.
        /// </summary>
        private static readonly Action<ILogger, long, int, Exception?> _dangerousCommandExecutionAttemptsReached = LoggerMessage.Define<long, int>(
            LogLevel.Error, 
            new EventId(default, nameof(DangerousCommandExecutionAttemptsReached)),
            "Command {CommandId} execution retries reached {Attempts}");
        
        public static void DangerousCommandExecutionAttemptsReached(ILogger logger, long id, int attemptId)
        {
            _dangerousCommandExecutionAttemptsReached(logger, id, attemptId, default);
        }
        #endregion
    }
}
