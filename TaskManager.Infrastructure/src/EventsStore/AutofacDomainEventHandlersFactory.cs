/*
 * Resolves every handler registered as IHandleDomainEvent<T> for a runtime event type T by asking
 * Autofac for an IEnumerable of that closed type. The constructed type is cached per event type in
 * a static dictionary.
 */
using System.Collections.Concurrent;
using Autofac;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.EventsStore;

public class AutofacDomainEventHandlersFactory : ICreateDomainEventHandler
{
    private readonly ILifetimeScope _scope;

    public AutofacDomainEventHandlersFactory(
        ILifetimeScope scope)
    {
        _scope = scope;
    }

    private static readonly ConcurrentDictionary<Type, Type> HandlersTypes = new();

    public IEnumerable<IHandleDomainEvent> CreateHandlers(Type eventType)
    {
        if (!HandlersTypes.TryGetValue(eventType, out var type))
        {
            var handlerType = typeof(IHandleDomainEvent<>).MakeGenericType(eventType);
            type = typeof(IEnumerable<>).MakeGenericType(handlerType);

            HandlersTypes.TryAdd(eventType, type);
        }

        // When no handler is registered, Autofac returns an empty collection, so the result is an
        // empty sequence.
        return ((System.Collections.IEnumerable)_scope.Resolve(type)).Cast<IHandleDomainEvent>();
    }
}
