/*
 * Wires the domain-events infrastructure into an Autofac container: observer registries, event
 * streams, per-entity stream mappers, the serializer, upcasters, a SQLite per-user events queue
 * and domain-event handlers. Stream mappers go through three stages. First a default or
 * hand-written mapper is registered per entity type. Then a collection registration gathers the
 * mapper for each event-sourced domain type. Last, a registry is built once from that collection.
 * The queue is enqueued through a factory bound to the caller's transaction, and dequeued on the
 * scope's connection with no transaction, while stream subscriptions come from a factory that
 * hands out one shared no-op object.
 */
using Autofac;
using Dapper;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Queue;
using TaskManager.EventSourcing.Store;
using TaskManager.EventSourcing.StreamsSubscriptions;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.Events;
using TaskManager.Infrastructure.EventsQueue;
using TaskManager.Infrastructure.EventsStore;
using TaskManager.Local.Api.Infrastructure.EventsSourcing;
using TaskManager.Local.Api.Infrastructure.EventsSourcing.Mappers;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class DomainEventsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Observer registries are shared within a lifetime scope, so everything resolved in one
        // scope sees the same registry instance.
        builder.RegisterType<DomainEventsObserversRegistry>()
            .AsSelf()
            .InstancePerLifetimeScope();

        builder.RegisterType<MaterializedViewEventsObserversUnitOfWorkRegistry>()
            .AsSelf()
            .InstancePerLifetimeScope();

        // A new events stream is created for every resolution of IEventsStream<T>.
        builder.RegisterGeneric(typeof(EventsStream<>))
            .As(typeof(IEventsStream<>))
            .InstancePerDependency();

        // Stored-event tracking resolves to one static no-op tracker, so every lifetime scope
        // receives the same object.
        builder.Register(c =>
            {
                return NoopStoredEventsTracker.Instance;
            })
            .As<ITrackStoredEvents>()
            .InstancePerLifetimeScope();

        // Gives each concrete aggregate root in the domain assembly a fallback mapper, except
        // types EventSourcedEntities reports as derived, which get none here; for an aggregate
        // type T this registers DefaultLocalEventStreamMapper<T> exposed as EventStreamMapper<T>,
        // one instance for the container.
        foreach (var entityType in TaskmanAssemblies.Domain.GetTypes()
                     .Where(t => t is { IsAbstract: false, IsInterface: false })
                     .Where(t => typeof(IAggregateRoot).IsAssignableFrom(t)))
        {
            var isDerivedEntity = EventSourcedEntities.IsEntityDerivedType(entityType);
            if (!isDerivedEntity)
            {
                var mapperType = typeof(DefaultLocalEventStreamMapper<>).MakeGenericType(entityType);
                var mapperInterface = typeof(EventStreamMapper<>).MakeGenericType(entityType);

                builder.RegisterType(mapperType)
                    .AsImplementedInterfaces()
                    .As(mapperInterface)
                    .SingleInstance();
            }
        }

        // Hand-written mappers in this assembly are registered after the defaults, so where both
        // close EventStreamMapper<T> for the same T, Autofac's last-registration-wins rule makes
        // the hand-written mapper the one resolved.
        builder.RegisterAssemblyTypes(ThisAssembly)
            .PublicOrInternalOnly()
            .Where(x => x.IsAssignableTo<IMapEventStream>())
            .AsImplementedInterfaces()
            .AsClosedTypesOf(typeof(EventStreamMapper<>))
            .SingleInstance();

        builder.RegisterType<EventsIdsApplicator>()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<EventsCorrelationIdApplicator>()
            .AsImplementedInterfaces()
            .InstancePerLifetimeScope();

        // Observers come from the infrastructure assembly (public types) and, in the next
        // registration, from this assembly (public or internal types), each exposed as itself and
        // as its interfaces, one instance per lifetime scope.
        builder.RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
            .PublicOnly()
            .Where(x => x.IsAssignableTo<IObserveDomainEvent>())
            .WithBackgroundWorkerServices()
            .AsImplementedInterfaces()
            .AsSelf()
            .InstancePerLifetimeScope();

        builder.RegisterAssemblyTypes(ThisAssembly)
            .PublicOrInternalOnly()
            .Where(x => x.IsAssignableTo<IObserveDomainEvent>())
            .WithBackgroundWorkerServices()
            .AsImplementedInterfaces()
            .AsSelf()
            .InstancePerLifetimeScope();

        builder.RegisterType<AutofacEventsStreamFactory>()
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<EventsStreamsVersionsCommitter>()
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // Builds the mapper registry once, as a singleton, from whatever the
        // IEnumerable<IMapEventStream> registration supplies.
        builder.Register((ctx) =>
            {
                var mappers = ctx.Resolve<IEnumerable<IMapEventStream>>();
                return EventStreamMappersRegistry.Create(mappers);
            })
            .AsImplementedInterfaces()
            .SingleInstance();

        // Probes EventStreamMapper<T> for each domain type implementing IEventSourcedEntity;
        // TryResolve skips a type with no registered mapper instead of failing, so the list holds
        // only existing mappers, and it is built once and reused.
        builder.Register<IEnumerable<IMapEventStream>>((ctx) =>
            {
                var mappersTypes = TaskmanAssemblies.Domain.GetTypes()
                    .Where(x => typeof(IEventSourcedEntity).IsAssignableFrom(x));
                
                var mappers = new List<IMapEventStream>();
                foreach (var mapperType in mappersTypes)
                {
                    var mapperInterface = typeof(EventStreamMapper<>).MakeGenericType(mapperType);
                    if (ctx.TryResolve(mapperInterface, out var instance))
                    {
                        mappers.Add((IMapEventStream)instance);
                    }
                }

                return mappers;
            })
            .SingleInstance();

        builder.Register((ctx) =>
            {
                var mappers = ctx.Resolve<IEnumerable<IMapEventStream>>();
                return EventStreamMappersRegistry.Create(mappers);
            })
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterInstance(EventsSerializer.Instance)
            .AsImplementedInterfaces()
            .SingleInstance();

        // Open-generic registration so IUpcastEvents<T> can be resolved for any T, backed by a
        // no-op upcaster; concrete upcasters from the infrastructure assembly are registered next.
        builder.RegisterGeneric(typeof(NoopEventsUpcastingService<>))
            .As(typeof(IUpcastEvents<>))
            .InstancePerLifetimeScope();

        builder.RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
            .PublicOnly()
            .Where(t => t.IsClass && !t.IsAbstract && typeof(IUpcastEvents).IsAssignableFrom(t))
            .AsImplementedInterfaces()
            .InstancePerLifetimeScope();

        builder.RegisterType<AutofacEventsUpcasterFactory>()
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // Both queue types take constructor parameters supplied at resolve time, so each
        // resolution yields a new instance bound to the given connection and transaction.
        builder.RegisterType<SqliteUserScopedEventsQueue>()
            .AsSelf()
            .InstancePerDependency();

        builder.RegisterType<InitializedUserEventsQueue>()
            .AsSelf()
            .InstancePerDependency();

        builder.RegisterType<AutofacEnqueueEventFactory>()
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<NoOpEventsStreamSubscriptionsFactory>()
            .AsImplementedInterfaces()
            .SingleInstance();

        // Dequeueing uses the current scope's connection and a null transaction; the local is
        // declared as IDbTransaction? so TypedParameter.From matches the queue's transaction
        // parameter by that type even though the value is null, and with no lifetime given each
        // resolution builds a new queue.
        builder.Register(ctx =>
            {
                var conn = ctx.Resolve<IDbConnection>();
                IDbTransaction? transaction = null;

                return ctx.Resolve<SqliteUserScopedEventsQueue>(
                    TypedParameter.From(conn),
                    TypedParameter.From(transaction));
            })
            .As<IDequeueEvent>();

        builder.RegisterType<UserPendingEventsDispatcher>()
            .AsImplementedInterfaces()
            .InstancePerLifetimeScope();

        // Domain-event handlers come from the client API assembly, exposed under their interfaces,
        // one instance per lifetime scope.
        builder.RegisterAssemblyTypes(TaskmanAssemblies.ClientApi)
            .PublicOnly()
            .Where(x => x.IsAssignableTo<IHandleDomainEvent>())
            .AsImplementedInterfaces()
            .InstancePerLifetimeScope();

        builder.RegisterType<AutofacDomainEventHandlersFactory>()
            .AsImplementedInterfaces()
            .InstancePerDependency();
    }

    /// <summary>
    /// Builds an enqueue target tied to a caller's transaction: the SQLite queue is resolved with
    /// the transaction's own connection and the transaction itself, then passed as the
    /// IEnqueueEvent parameter when resolving InitializedUserEventsQueue.
    /// </summary>
    private class AutofacEnqueueEventFactory : IEnqueueEventFactory
    {
        private readonly ILifetimeScope _scope;

        public AutofacEnqueueEventFactory(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public IEnqueueEvent Create(IDbTransaction transaction)
        {
            var conn = transaction.Connection;

            var queue = _scope.Resolve<SqliteUserScopedEventsQueue>(
                TypedParameter.From(conn),
                TypedParameter.From(transaction));

            return _scope.Resolve<InitializedUserEventsQueue>(
                TypedParameter.From<IEnqueueEvent>(queue));
        }
    }

    /// <summary>
    /// Both overloads ignore their arguments and return the one no-op subscriptions object held by
    /// the factory, which is itself registered as a singleton.
    /// </summary>
    private class NoOpEventsStreamSubscriptionsFactory : ICreateEventStreamSubscriptions
    {
        private readonly NoOpEventsStreamSubscriptions _instance = new();

        public IEventStreamSubscriptions Create(IDbTransaction transaction, Type entityType,
            IEventsStreamScope streamScope)
        {
            return _instance;
        }

        public IEventStreamSubscriptions Create(IDbTransaction transaction, Type entityType)
        {
            return _instance;
        }
    }
}
