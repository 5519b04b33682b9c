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
            name = typeName.EndsWith("V1") ? typeName : null;
            return name != null;
        }
    }

    private static EventsTypesRegistry Build(params Type[] types) =>
        EventsTypesRegistryBuilder.Build(types, o => o.EventNameConventions = [new VersionSuffixConvention()]);

    [Fact]
    public void Events_are_named_by_attribute_or_convention_both_ways()
    {
        var registry = Build(typeof(TaskCreated), typeof(TaskClosedV1));

        Assert.Equal("task-created", registry.GetEventName(new TaskCreated()));
        Assert.Equal(typeof(TaskClosedV1), registry.GetEventType("TaskClosedV1"));
        Assert.Null(registry.GetEventType("unknown"));
    }

    [Fact]
    public void An_event_without_a_name_or_with_a_taken_name_is_refused()
    {
        var unnamed = Assert.Throws<EventsWithUndefinedNamesFound>(() => Build(typeof(TaskCreated), typeof(Nameless)));
        Assert.Equal([typeof(Nameless)], unnamed.Types);

        Assert.Throws<ArgumentException>(() => Build(typeof(TaskCreated), typeof(TaskCreatedAgain)));
    }
}
