/*
 * Registers the read-model services with Autofac: query execution, materialized-view writers and
 * repositories, change tracking and detection, name uniqueness validators and the parts of the
 * pending-reminders query. Lifetimes differ by component. Stateless helpers are built on each
 * resolution, and view writers and repositories are shared within a lifetime scope. The change
 * trackers and notification queues exist only inside scopes that carry specific tags.
 */
using Autofac;
using TaskManager.Client.Api.Contexts;
using TaskManager.Client.Api.WorkgroupContexts;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.DomainEventsObservers.ChecklistItems;
using TaskManager.Infrastructure.DomainEventsObservers.Workgroups;
using TaskManager.Infrastructure.ReadModel;
using TaskManager.Infrastructure.Views;
using TaskManager.Local.Api.Infrastructure.DataAccess.ReadModel.Issues.Reminders;
using TaskManager.Local.Api.Infrastructure.MaterializedViews;

namespace TaskManager.Local.Api.Infrastructure.DI {

    public class ReadModelModule : Module {

        protected override void Load(ContainerBuilder builder) {
            builder.RegisterType<QueryExecutor>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<AutofacQueryScopeFactory>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            // Open generic: each closed MaterializedViewProjectionWriter<T> gets one instance per
            // lifetime scope, and the concrete type and its interfaces both resolve to that same
            // instance.
            builder.RegisterGeneric(typeof(MaterializedViewProjectionWriter<>))
                .AsImplementedInterfaces()
                .AsSelf()
                .InstancePerLifetimeScope();

            builder.RegisterType<ViewRepositoryOptions>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            // Requests for IViewRepository<T>, ViewRepository<T> or UserScopedViewRepository<T>
            // all receive the same UserScopedViewRepository<T> within a lifetime scope, so this
            // registration never hands out a plain ViewRepository<T>.
            builder.RegisterGeneric(typeof(UserScopedViewRepository<>))
                .As(typeof(IViewRepository<>))
                .As(typeof(ViewRepository<>))
                .AsSelf()
                .InstancePerLifetimeScope();

            builder.RegisterType<AutofacViewRepositoryFactory>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            // Resolving this outside a lifetime scope tagged with one of these five names makes
            // Autofac throw. Inside such a scope, and in its child scopes, one tracker is shared.
            builder.RegisterType<MaterializedViewsChangeTracker>()
                .AsImplementedInterfaces()
                .InstancePerMatchingLifetimeScope(
                    "ping:synchronization:user-profile",
                    "application-schema-updater",
                    "ping:user-initialization",
                    "ping:execute-pending-commands",
                    "ping:http-request-scope");

            // Unlike the change tracker, this tag list has no HTTP request tag. Resolving it from
            // an HTTP request scope therefore fails unless an enclosing scope carries one of these
            // four tags.
            builder.RegisterType<IssueListTransfersTracker>()
                .AsImplementedInterfaces()
                .InstancePerMatchingLifetimeScope(
                    "ping:synchronization:user-profile",
                    "application-schema-updater",
                    "ping:user-initialization",
                    "ping:execute-pending-commands");

            builder.RegisterType<ChecklistItemsEventsNotificationQueue>()
                .AsImplementedInterfaces()
                .InstancePerMatchingLifetimeScope(
                    "ping:synchronization:user-profile",
                    "application-schema-updater",
                    "ping:user-initialization",
                    "ping:execute-pending-commands");

            // Registered only as its own type, so consumers must depend on JoinedWorkgroupsQueue
            // itself rather than on an interface.
            builder.RegisterType<JoinedWorkgroupsQueue>()
                .AsSelf()
                .InstancePerMatchingLifetimeScope(
                    "ping:synchronization:user-profile",
                    "application-schema-updater",
                    "ping:user-initialization",
                    "ping:execute-pending-commands");

            builder.RegisterType<MaterializedViewsUnitOfWork>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            builder.RegisterType<MaterializedViewsChangesDetectionService>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<EventBasedChangeSourceBuilder>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<ContextNameUniquenessValidator>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            // Singletons are created once per container, and their dependencies are taken from the
            // root scope rather than from any tagged or per-request scope.
            builder.RegisterType<BuildIssuesWithPendingRemindersQueryText>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<PendingPendingRemindersQueryCurrentTimeProvider>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<TodayUtcDatesRangeFactory>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<NoopTransactionScopeProvider>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<WorkgroupContextNameUniquenessValidator>()
                .AsImplementedInterfaces()
                .InstancePerDependency();
        }

    }

}
