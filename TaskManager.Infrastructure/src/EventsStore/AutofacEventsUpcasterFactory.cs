/*
 * Resolves from the Autofac scope the IUpcastEvents<T> registered for a runtime type T. The closed
 * generic type is cached per type in a static dictionary shared by all instances.
 */
using System.Collections.Concurrent;
using Autofac;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.EventsStore;

public class AutofacEventsUpcasterFactory : ICreateEventsUpcaster
{
    private readonly ILifetimeScope _scope;

    public AutofacEventsUpcasterFactory(
        ILifetimeScope scope)
    {
        _scope = scope;
    }

    private static readonly ConcurrentDictionary<Type, Type> EventStreamsTypes = new();

    public IUpcastEvents Create(Type entityType)
    {
        if (!EventStreamsTypes.TryGetValue(entityType, out var type))
        {
            type = typeof(IUpcastEvents<>).MakeGenericType(entityType);

            EventStreamsTypes.TryAdd(entityType, type);
        }

        return (IUpcastEvents)_scope.Resolve(type);
    }
}
