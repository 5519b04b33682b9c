/*
 * Resolves from the Autofac scope the component registered as IHandleCommand<T> for a runtime
 * command type T. The closed generic type is cached per command type in a static dictionary shared
 * by all instances.
 */
using System.Collections.Concurrent;
using Autofac;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.EventsStore;

public class AutofacCommandHandlerFactory : ICreateCommandHandler
{
    private readonly ILifetimeScope _scope;

    public AutofacCommandHandlerFactory(
        ILifetimeScope scope)
    {
        _scope = scope;
    }

    private static readonly ConcurrentDictionary<Type, Type> HandlersTypes = new();

    public IHandleCommand Create(Type commandType)
    {
        if (!HandlersTypes.TryGetValue(commandType, out var type))
        {
            type = typeof(IHandleCommand<>).MakeGenericType(commandType);

            HandlersTypes.TryAdd(commandType, type);
        }

        return (IHandleCommand)_scope.Resolve(type);
    }
}
