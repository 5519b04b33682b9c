/*
 * Registers balloon notification services with Autofac, plus two factories that pick a handler for
 * each notification item by its runtime type. Each factory maps the item type T to a closed
 * generic interface, IProvideNotificationItemData<T> or IProvideNotificationDelayStrategy<T>. It
 * caches that mapping in a static dictionary and resolves the interface from its lifetime scope,
 * passing the item as a constructor argument. Public implementations of both interfaces are found
 * by scanning the infrastructure assembly. When no delay strategy exists for an item type,
 * NoDelayStrategy is used instead.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Autofac;
using Autofac.Core;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NotificationDelayStrategy;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Local.Api.Infrastructure.DI
{
    public class BalloonNotificationsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<AutofacNotificationItemDataProviderFactory>().AsImplementedInterfaces().SingleInstance();

            // Built once from the scope that resolves this singleton, then shared by every
            // consumer of ICreateBalloonNotificationPresenter.
            builder.Register(ctx =>
            {
                    var scope = ctx.Resolve<ILifetimeScope>(); 
                    return UsersBalloonNotificationPresenters.Create(scope);
                }).As<ICreateBalloonNotificationPresenter>()
                .SingleInstance();
            
            builder.RegisterType<BalloonNotificationPresenter>().AsImplementedInterfaces();
            builder.RegisterType<DatabaseNotificationsQueue>().AsImplementedInterfaces().InstancePerLifetimeScope();

            // Every public type in the infrastructure assembly assignable to
            // IProvideNotificationItemData is registered under all its interfaces. A provider
            // implementing IProvideNotificationItemData<T> can therefore be found when the factory
            // resolves that closed type.
            builder.RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
                .PublicOnly()
                .Where(x => x.IsAssignableTo<IProvideNotificationItemData>())
                .AsImplementedInterfaces()
                .InstancePerDependency();
            builder.RegisterType<BalloonNotificationsSerializer>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<NotificationsPriority>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AutofacNotificationDelayStrategyFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
            // Scanned delay strategies live per lifetime scope, unlike the data providers above,
            // which are created per dependency.
            builder.RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
                .PublicOnly()
                .Where(x => x.IsAssignableTo<IProvideNotificationDelayStrategy>())
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();
            // Registered only under its own type, so it never answers a request for a
            // delay-strategy interface and serves solely as the factory's explicit fallback.
            builder.RegisterType<NoDelayStrategy>().AsSelf().SingleInstance();
            builder.RegisterType<IgnoreAllExceptReminderAfterCertainTime>().AsImplementedInterfaces().SingleInstance();
        }
        private class AutofacNotificationItemDataProviderFactory : ICreateNotificationItemDataProvider
        {
            /// <summary>
            /// Static, so the item-type-to-interface cache is shared by every instance of this
            /// factory. ConcurrentDictionary keeps simultaneous lookups and additions consistent.
            /// </summary>
            private static readonly ConcurrentDictionary<Type, Type> NotificationTypes = new ConcurrentDictionary<Type, Type>();
            private readonly ILifetimeScope _scope;

            public AutofacNotificationItemDataProviderFactory(ILifetimeScope scope)
            {
                _scope = scope;
            }
            public IProvideNotificationItemData CreateFor(IBalloonNotificationItem item)
            {
                var itemType = item.GetType();
                // For example, an item whose runtime type is X maps to
                // IProvideNotificationItemData<X>. If two calls miss at once, both build the same
                // type and TryAdd keeps the first, so the result is unchanged.
                if (!NotificationTypes.TryGetValue(itemType, out var type))
                {
                    type = typeof(IProvideNotificationItemData<>).MakeGenericType(itemType);
                    NotificationTypes.TryAdd(itemType, type);
                }

                // The ResolvedParameter supplies the item to any constructor parameter assignable
                // to IBalloonNotificationItem. Resolve throws if nothing is registered for the
                // closed type.
                return (IProvideNotificationItemData)_scope.Resolve(type, new ResolvedParameter(
                    (info, context)=> info.ParameterType.IsAssignableTo<IBalloonNotificationItem>(),
                    (info, context)=> item));
            }
        }
        
        private class AutofacNotificationDelayStrategyFactory : ICreateNotificationDelayStrategy
        {
            private static readonly ConcurrentDictionary<Type, Type> NotificationTypes =
                new ConcurrentDictionary<Type, Type>();

            private readonly ILifetimeScope _scope;

            public AutofacNotificationDelayStrategyFactory(ILifetimeScope scope)
            {
                _scope = scope;
            }

            public IProvideNotificationDelayStrategy CreateFor(IBalloonNotificationItem item)
            {
                var itemType = item.GetType();
                if (!NotificationTypes.TryGetValue(itemType, out var type))
                {
                    type = typeof(IProvideNotificationDelayStrategy<>).MakeGenericType(itemType);
                    NotificationTypes.TryAdd(itemType, type);
                }

                // ResolveOptional returns null instead of throwing when no strategy is registered
                // for this item's closed type.
                var instance = _scope.ResolveOptional(type, new ResolvedParameter(
                    (info, context) => info.ParameterType.IsAssignableTo<IBalloonNotificationItem>(),
                    (info, context) => item));
                // The null case falls back to the shared NoDelayStrategy, so a caller always
                // receives a strategy.
                instance ??= _scope.Resolve<NoDelayStrategy>();
                return (IProvideNotificationDelayStrategy)instance;
            }
        }
    }
}
