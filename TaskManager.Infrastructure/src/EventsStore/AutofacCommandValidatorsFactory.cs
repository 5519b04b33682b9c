/*
 * Resolves every validator registered as IValidateCommand<T> for the given type T by asking
 * Autofac for an IEnumerable of that closed type. The constructed enumerable type is cached per T
 * in a static dictionary.
 */
using System.Collections.Concurrent;
using Autofac;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.EventsStore;

public class AutofacCommandValidatorsFactory : ICreateCommandValidators
{
    private readonly ILifetimeScope _scope;

    public AutofacCommandValidatorsFactory(
        ILifetimeScope scope)
    {
        _scope = scope;
    }

    private static readonly ConcurrentDictionary<Type, Type> ValidatorsTypes = new();

    public IEnumerable<IValidateCommand> Create(Type entityType)
    {
        if (!ValidatorsTypes.TryGetValue(entityType, out var type))
        {
            var validatorType = typeof(IValidateCommand<>).MakeGenericType(entityType);
            type = typeof(IEnumerable<>).MakeGenericType(validatorType);

            ValidatorsTypes.TryAdd(entityType, type);
        }

        // Autofac resolves an IEnumerable with no registrations as an empty collection, so the
        // caller gets an empty sequence rather than an error.
        return ((System.Collections.IEnumerable)_scope.Resolve(type)).Cast<IValidateCommand>();
    }
}
