/*
 * Checks how EventsTypesRegistryBuilder names event types: by the EventName attribute or, for
 * types without it, by a configured convention, here VersionSuffixConvention, which gives a type
 * whose name ends in V1 that name and leaves others unnamed. The registry answers in both
 * directions and gives null for an unknown name. Every type left without a name is collected into
 * EventsWithUndefinedNamesFound, and two types claiming one name raise an ArgumentException.
 */
using System;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using Xunit;

namespace TaskManager.Tests.EventSourcing;

public class EventsTypesRegistryTests
{
    [EventName("task-created")]
    public class TaskCreated : DomainEvent;

    public class TaskClosedV1 : DomainEvent;

    public class Nameless : DomainEvent;

    [EventName("task-created")]
    public class TaskCreatedAgain : DomainEvent;

    private class VersionSuffixConvention : IExtractEventName
    {
        public bool TryGetName(Type type, out string name) =>
            TryGetName(type.Namespace, type.Name, out name);

        public bool TryGetName(string typeNamespace, string typeName, out string name)
        {
            // Nameless has neither the attribute nor the suffix, so it gets null here and is
            // reported as unnamed.
            name = typeName.EndsWith("V1") ? typeName : null;
            return name != null;
        }
    }

    private static EventsTypesRegistry Build(params Type[] types) =>
        EventsTypesRegistryBuilder.Build(types, o => o.EventNameConventions = [new VersionSuffixConvention()]);

    [Fact]
    public void Events_AreNamedByAttributeOrConvention_BothWays()
    {
        var registry = Build(typeof(TaskCreated), typeof(TaskClosedV1));

        Assert.Equal("task-created", registry.GetEventName(new TaskCreated()));
        Assert.Equal(typeof(TaskClosedV1), registry.GetEventType("TaskClosedV1"));
        Assert.Null(registry.GetEventType("unknown"));
    }

    [Fact]
    public void Event_WithoutANameOrWithATakenName_IsRefused()
    {
        var unnamed = Assert.Throws<EventsWithUndefinedNamesFound>(() => Build(typeof(TaskCreated), typeof(Nameless)));
        Assert.Equal([typeof(Nameless)], unnamed.Types);

        Assert.Throws<ArgumentException>(() => Build(typeof(TaskCreated), typeof(TaskCreatedAgain)));
    }
}
