/*
 * Builds the repository for an entity type at run time by closing IEventSourcedEntityRepository<>
 * over that type and resolving it from the injected Autofac lifetime scope, then casting the
 * result to the non-generic interface.
 */
using System;
using System.Collections.Concurrent;
using Autofac;
using TaskManager.Application;

namespace TaskManager.Infrastructure.Repositories;

public class AutofacEventSourcedEntityRepositoryFactory : ICreateEventSourcedEntityRepository
{
    /// <summary>
    /// Static, so every factory instance shares it; if two threads race on TryAdd, both have
    /// computed the same closed type, so it does not matter whose entry wins.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, Type> EventStreamsTypes = new();
    private readonly ILifetimeScope _scope;

    public AutofacEventSourcedEntityRepositoryFactory(ILifetimeScope scope)
    {
        _scope = scope;
    }

    public IEventSourcedEntityRepository Create(Type entityType)
    {
        if (EventStreamsTypes.TryGetValue(entityType, out var streamType))
            return (IEventSourcedEntityRepository)_scope.Resolve(streamType);

        streamType = typeof(IEventSourcedEntityRepository<>).MakeGenericType(entityType);
        EventStreamsTypes.TryAdd(entityType, streamType);
        return (IEventSourcedEntityRepository)_scope.Resolve(streamType);
    }
}
