/*
 * Picks a policy's command dispatcher based on the origin of the events it reacts to. Spontaneous
 * events go to the local builder, which chooses between user and service sources. Once any other
 * origin is seen, Build returns a plain dispatcher that sends every command with a service source
 * and an unknown device. AppendSourceEvent calls must come before Build, which reads both the flag
 * and the local builder's collected events.
 */
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.Application;
using TaskManager.Common;

namespace TaskManager.Infrastructure.DomainEventsObservers.Policies;

public class PolicyCommandsDispatcherBuilder : IBuildPolicyCommandsDispatcher
{
    private readonly ICommandsBus _commandsBus;
    private readonly IBuildLocalPolicyCommandsDispatcher _localPolicyCommandsDispatcher;
    /// <summary>
    /// Starts true, so Build with no appended events defers to the local builder.
    /// </summary>
    private bool _allEventsAreLocal = true;

    public PolicyCommandsDispatcherBuilder(ICommandsBus commandsBus, IBuildLocalPolicyCommandsDispatcher localPolicyCommandsDispatcher)
    {
        _commandsBus = commandsBus;
        _localPolicyCommandsDispatcher = localPolicyCommandsDispatcher;
    }

    public void AppendSourceEvent(IEvent @event, EventOrigin origin)
    {
        if (origin == EventOrigin.Spontaneous)
            _localPolicyCommandsDispatcher.AppendSourceEvent(@event);
        else
            _allEventsAreLocal = false;
    }

    public IDispatchCommand BuildForEvent(UserProfile userProfile, EventOrigin origin, IEvent @event)
    {
        // BuildForEvent ignores the appended events and the flag, and judges this single event by
        // its origin alone.
        if (origin == EventOrigin.Spontaneous)
            return _localPolicyCommandsDispatcher.BuildForEvent(userProfile, @event);

        return new PolicyCommandsDispatcher(_commandsBus);
    }

    public IDispatchCommand Build(UserProfile userProfile)
    {
        if (_allEventsAreLocal)
            return _localPolicyCommandsDispatcher.Build(userProfile);
        else
            return new PolicyCommandsDispatcher(_commandsBus);
    }

    private class PolicyCommandsDispatcher : IDispatchCommand
    {
        private readonly ICommandsBus _commandsBus;
        private readonly ICommandSource _commandSource;

        public PolicyCommandsDispatcher(ICommandsBus commandsBus)
        {
            _commandsBus = commandsBus;
            _commandSource = new PolicySource();
        }

        public Task<string> SendAsync<TCommand>(TCommand command) where TCommand : ICommand
        {
            return _commandsBus.SendAsync(command, _commandSource);
        }

        public Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands) where TCommand : ICommand
        {
            return _commandsBus.SendAsync(commands, _commandSource);
        }
    }

    /// <summary>
    /// Fixed service source with an unknown device, attached to every command sent through
    /// PolicyCommandsDispatcher.
    /// </summary>
    private class PolicySource : ICommandSource
    {
        public PolicySource()
        {
            SourceId = "service";
            DeviceId = DeviceId.Unknown;
        }

        public string SourceId { get; }
        public DeviceId DeviceId { get; }
    }
}
