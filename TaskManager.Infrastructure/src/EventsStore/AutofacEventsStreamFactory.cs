/*
 * Resolves from the Autofac scope the IEventsStream<T> registered for a runtime entity type T. The
 * closed generic type is cached per entity type in a static dictionary shared by all instances.
 */
using System.Collections.Concurrent;
using Autofac;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.EventsStore;

public class AutofacEventsStreamFactory : ICreateEventsStream
{
    private readonly ILifetimeScope _scope;

    public AutofacEventsStreamFactory(
        ILifetimeScope scope)
    {
        _scope = scope;
    }

    private static readonly ConcurrentDictionary<Type, Type> EventStreamsTypes = new();

    public IEventsStream Create(Type entityType)
    {
        if (!EventStreamsTypes.TryGetValue(entityType, out var type))
        {
            type = typeof(IEventsStream<>).MakeGenericType(entityType);

            EventStreamsTypes.TryAdd(entityType, type);
        }

        return (IEventsStream)_scope.Resolve(type);
    }
}
