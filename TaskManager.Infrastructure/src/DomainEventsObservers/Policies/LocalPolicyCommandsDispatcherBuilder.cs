/*
 * Builds command dispatchers for policies that react to local events, and tags each command with a
 * source saying whether the change came from the user or the service. Events can be collected with
 * AppendSourceEvent and judged together by Build, or one event can be judged by BuildForEvent.
 * Either way, the dispatcher forwards commands to the bus with a fixed source carrying the device
 * id set at construction.
 */
using System.Collections.Generic;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.Application;
using TaskManager.Domain.IssueListsAssignations.Events;
using IssueBecameAvailable = TaskManager.Domain.IssueListsAssignations.Events.IssueBecameAvailable;
using TaskManager.Common;

namespace TaskManager.Infrastructure.DomainEventsObservers.Policies;

public class LocalPolicyCommandsDispatcherBuilder : IBuildLocalPolicyCommandsDispatcher
{
    private readonly ICommandsBus _commandsBus;
    private readonly DeviceId _deviceId;
    private readonly List<IEvent> _sourceEvents = new();

    private LocalPolicyCommandsDispatcherBuilder(ICommandsBus commandsBus, DeviceId deviceId)
    {
        _commandsBus = commandsBus;
        _deviceId = deviceId;
    }

    /// <summary>
    /// Used where there is no parent command, as in background scopes, so the device is unknown.
    /// </summary>
    public static IBuildLocalPolicyCommandsDispatcher CreateDetachedLocalPolicyCommandsDispatcher(ICommandsBus commandsBus)
        => new LocalPolicyCommandsDispatcherBuilder(commandsBus, DeviceId.Unknown);

    /// <summary>
    /// Carries the device id of the command whose handling produced the events.
    /// </summary>
    public static IBuildLocalPolicyCommandsDispatcher CreateForParentCommand(ICommandsBus commandsBus, ICommand command)
        => new LocalPolicyCommandsDispatcherBuilder(commandsBus, command.SourceDeviceId);

    public void AppendSourceEvent(IEvent @event)
    {
        _sourceEvents.Add(@event);
    }

    public IDispatchCommand BuildForEvent(UserProfile userProfile, IEvent @event)
    {
        return BuildForEvents(userProfile, new [] { @event });
    }

    public IDispatchCommand BuildForEvents(UserProfile userProfile, IEnumerable<IEvent> events)
    {
        // Starts true, so an empty event list, including Build with nothing appended, yields the
        // user source. A single event that is not the user's own switches it to service.
        var userOwnChange = true;
        foreach (var @event in events)
        {
            if (!IsUserOwnChange(@event, userProfile))
            {
                userOwnChange = false;
                break;
            }
        }

        var commandSource = userOwnChange ?
            new LocalPolicySource("user", _deviceId) :
            new LocalPolicySource("service", _deviceId);

        return new LocalPolicyCommandsDispatcher(_commandsBus, commandSource);
    }

    public IDispatchCommand Build(UserProfile userProfile)
    {
        return BuildForEvents(userProfile, _sourceEvents);
    }

    private static bool IsUserOwnChange(IEvent @event, UserProfile userProfile)
    {
        // An event counts as the user's own only when its correlation id has a command attempt id
        // of zero, the profile's user id and client name, and a user command source.
        bool correlationMatched = @event.CorrelationId.CommandAttemptId == 0
                                  && @event.CorrelationId.CreatorUserId == userProfile.UserId.Value
                                  && @event.CorrelationId.ClientName == userProfile.ClientName
                                  && @event.CorrelationId.CommandSourceId == "user";

        // IssueBecameAvailableV1 events are always treated as service changes, even when the
        // correlation matches.
        var isIssueReleased = @event is IssueBecameAvailable.IssueBecameAvailableV1;

        return correlationMatched && !isIssueReleased;
    }

    /// <summary>
    /// Each send passes the command or batch to the bus along with the source fixed at build time.
    /// </summary>
    private class LocalPolicyCommandsDispatcher(ICommandsBus commandsBus, ICommandSource commandSource)
        : IDispatchCommand
    {
        public Task<string> SendAsync<TCommand>(TCommand command) where TCommand : ICommand
        {
            return commandsBus.SendAsync(command, commandSource);
        }

        public Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands) where TCommand : ICommand
        {
            return commandsBus.SendAsync(commands, commandSource);
        }
    }

    private class LocalPolicySource(string sourceId, DeviceId deviceId) : ICommandSource
    {
        public string SourceId { get; } = sourceId;
        public DeviceId DeviceId { get; } = deviceId;
    }
}
