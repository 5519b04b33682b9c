/*
 * Registers with Autofac the services for synchronization between the local event store and a
 * remote event stream: hosted loop services, the synchronization phases, effect broadcasters,
 * materialized view snapshot and changelog services, push conflict resolution and
 * disabled-synchronization reporting. Lifetimes carry meaning: SingleInstance for shared caches,
 * counters and hosted services, InstancePerLifetimeScope for collaborators that one
 * synchronization scope must share, and InstancePerDependency for services rebuilt on each
 * resolve. Per-user push services come from a nested factory that resolves a remote batch stream
 * and a version committer bound to that user's database, then wraps the pusher in a background
 * service. Small private subclasses supply local table names, a configured reporter address and an
 * empty container configuration for command-scoped observers.
 */
using System;
using System.Linq;
using Autofac;
using Autofac.Core;
using Microsoft.Extensions.Configuration;
using TaskManager.Client.Api.Common.ApplicationData;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.Commands.ViewsChangelog;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Infrastructure.Synchronization.ConflictsResolution;
using TaskManager.Infrastructure.Synchronization.DisabledNotifications;
using TaskManager.Infrastructure.Synchronization.Effects;
using TaskManager.Infrastructure.Synchronization.Effects.Checklists;
using TaskManager.Infrastructure.Synchronization.Effects.IssueDetails;
using TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews;
using TaskManager.Infrastructure.Synchronization.Phases.DeleteUnobtainableStreams;
using TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams;
using TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;
using TaskManager.Infrastructure.Synchronization.Phases.RevertConflictingChanges;
using TaskManager.Infrastructure.Synchronization.SynchronizationLimits;
using TaskManager.Infrastructure.Synchronization.Views.Changelog;
using TaskManager.Infrastructure.Synchronization.Views.Snapshots;
using TaskManager.Infrastructure.Users;
using TaskManager.Infrastructure.Views.Snapshots;
using TaskManager.Local.Api.Infrastructure.DataAccess;
using TaskManager.Local.Api.Infrastructure.Synchronization;
using TaskManager.Local.Api.Infrastructure.Synchronization.DisabledSynchronization;
using TaskManager.LogsCollector;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class SynchronizationModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LocalSynchronizationLoopLoggerFactory>().AsImplementedInterfaces().SingleInstance();
        // Every resolve of ISynchronizeState builds a new StateSynchronizationService.
        builder.RegisterType<StateSynchronizationService>().As<ISynchronizeState>().InstancePerDependency();

        // Both hosted services are registered only by their concrete type, so they must be
        // resolved by class, and one instance of each is shared.
        builder.RegisterType<StateSynchronizationHostedService>().AsSelf().SingleInstance();
        builder.RegisterType<FetchRemoteChangesHostedService>().AsSelf().SingleInstance();
        // These three stay InstancePerDependency because the factory below resolves them with
        // per-user typed parameters. A shared instance would keep the first user's stream and
        // connection.
        builder.RegisterType<CommandToRemoteStreamBatchPushService>().AsSelf().InstancePerDependency();
        builder.RegisterType<BackgroundCommandToRemoteStreamBatchPushService>().AsSelf().InstancePerDependency();
        builder.RegisterType<BackgroundCommandToRemoteStreamBatchPushServiceFactory>().AsSelf().InstancePerDependency();
        // The factory is resolved once here and handed to the registry's CreateInstance. The
        // resulting ICreateCommandToRemoteStreamPushService is a singleton, so every consumer
        // shares the same registry.
        builder.Register(ctx =>
        {
            BackgroundCommandToRemoteStreamBatchPushServiceFactory factory = ctx.Resolve<BackgroundCommandToRemoteStreamBatchPushServiceFactory>();
            return UsersCommandToRemoteStreamPushServiceRegistry.CreateInstance(factory);
        }).As<ICreateCommandToRemoteStreamPushService>().SingleInstance();

        // Registered both as itself and as its interfaces, so asking by class or by interface
        // within one lifetime scope returns the same instance.
        builder.RegisterType<ChangesReversalService>().AsSelf().AsImplementedInterfaces().InstancePerLifetimeScope();

        // No lifetime is given, so Autofac's default applies and each resolve creates a new phase.
        builder.RegisterType<PushChangesPhase>().AsSelf().AsImplementedInterfaces();
        builder.RegisterType<RevertConflictingChangesPhase>().AsSelf().AsImplementedInterfaces();

        builder.RegisterType<FailedCommandsObserver>().AsImplementedInterfaces().InstancePerLifetimeScope();
        builder.RegisterType<ExecutePendingCommandsPhase>().AsImplementedInterfaces().InstancePerLifetimeScope();

        // Uses the nested subclass below, which points the shared repository logic at the local
        // events tables.
        builder.RegisterType<LocalCommittedEventsStreamHeadsRepository>().AsImplementedInterfaces().InstancePerLifetimeScope();
        builder.RegisterType<Md5StreamHeadPartitionStampCalculatorFactory>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<RemoteStreamsStateProvider>().AsImplementedInterfaces().InstancePerLifetimeScope();
        // The fetch phase registration is kept in a helper and registers the cached variant of the
        // phase.
        ConfigureFetchPhase(builder);
        // The cache is a singleton, so remote stream state survives across synchronization scopes
        // while the provider above is recreated per scope.
        builder.RegisterType<RemoteStreamsStateMemoryCache>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<MergeRemoteChangesPhase>().AsImplementedInterfaces().InstancePerLifetimeScope();
        builder.RegisterType<DeleteUnobtainableStreamsPhase>().AsImplementedInterfaces().InstancePerLifetimeScope();

        builder.RegisterType<SynchronizationStatusBroadcaster>().AsImplementedInterfaces().InstancePerLifetimeScope();
        builder.RegisterType<AutofacSynchronizationScopeFactory>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<MaterializedViewsEffectsBroadcaster>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<ChecklistsEffectsBroadcaster>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<IssueDetailsEffectsBroadcaster>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<SynchronizationEffectsRegistry>().AsImplementedInterfaces().InstancePerDependency();

        // Scans the Infrastructure assembly for public, non-abstract classes implementing
        // IObserverMaterializedViewsChanges and registers each under all its interfaces. A new
        // observer class is picked up without editing this module, and resolving an IEnumerable of
        // that interface yields all of them.
        builder.RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
            .PublicOnly()
            .Where(t => t.IsAssignableTo<IObserverMaterializedViewsChanges>() && !t.IsAbstract && t.IsClass)
            .AsImplementedInterfaces()
            .InstancePerDependency();
        // The observers factory is shared within a scope while each observer it obtains is created
        // per dependency.
        builder.RegisterType<AutofacMaterializedViewsChangesObserversFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();

        // Each of the three registries below is paired with a factory of the same lifetime scope,
        // and the registry is resolvable only by its concrete type.
        builder.RegisterType<CommandScopedDomainEventsObserversRegistry>().AsSelf().InstancePerLifetimeScope();
        builder.RegisterType<LocalApiCommandDomainEventsObserversRegistryFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();

        builder.RegisterType<MaterializedViewsRebuilderDomainEventsObserversRegistry>().AsSelf().InstancePerLifetimeScope();
        builder.RegisterType<MaterializedViewsRebuilderDomainEventsObserversRegistryFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();

        builder.RegisterType<MergeRemoteChangesDomainEventsObserversRegistry>().AsSelf().InstancePerLifetimeScope();
        builder.RegisterType<MergeRemoteChangedDomainEventsObserversRegistryFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();

        builder.RegisterType<CommandMaterializedViewsChangelog>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<MaterializedViewsChangelogEntryBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<MaterializedViewChangelogTypeBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<CommandViewsChangesTracker>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<MaterializedViewsSnapshotsService>().AsSelf().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<ScopedMaterializedViewsSnapshotsService>().AsSelf().InstancePerDependency();
        builder.RegisterType<MaterializedViewsChangelog>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<MaterializedViewsSnapshotsRepository>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<MaterializedViewSnapshotTypeBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<MaterializedViewsChangelogEntryApplicator>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<SnapshotForChangelogPredicateBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<ResetMaterializedViewsSnapshotsService>().AsImplementedInterfaces().InstancePerDependency();

        // The single-operation limit is a singleton, so one object holds the limit for the whole
        // process.
        builder.RegisterType<CesSingleOperationLimit>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<CachedRemoteChangesApplicabilityValidator>().AsImplementedInterfaces().InstancePerDependency();
        // The triggers combine four signals read from other registrations: command queue changes,
        // fetched remote changes, pushed remote changes and the login of a user that is not yet
        // initialized. Being a singleton, the signals are read once on first resolve, and
        // resolution fails if any of the four observer services is not registered.
        builder.Register(context => new SynchronizationTriggers(
            context
                .Resolve<IObserveCommandsQueues<Id<Domain.Users.User>>>()
                .QueueChangedSignal,
            context
                .Resolve<IObserveRemoteChangesFetch<Id<Domain.Users.User>>>()
                .RemoteChangesFetchedSignal,
            context
                .Resolve<IObserveChangesPush<Id<Domain.Users.User>>>()
                .RemoteChangesPushedSignal,
            context
                .Resolve<IObserveUsersLogin>()
                .NotInitializedUserLoggedInSignal
        )).AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<UserSynchronizationStatisticsProvider>().AsImplementedInterfaces().InstancePerDependency();
        // The lambda returns the static SynchronizationProcessGuard.Instance, so although no
        // lifetime is set, both interfaces always get the same guard object.
        builder.Register(c => SynchronizationProcessGuard.Instance)
            .As<IObserveSynchronizationProcess>()
            .As<IEnsureResumedSynchronizationProcess>();

        builder.RegisterType<PausedSynchronizationHostedServiceDelayStrategy>().AsImplementedInterfaces().SingleInstance();

        builder.RegisterType<CentralServerObserverService>().AsSelf().AsImplementedInterfaces().SingleInstance();

        builder
            .RegisterType<PushConflictsResolutionPolicy>()
            .AsImplementedInterfaces();

        // RegisterInstance exposes the static counters registry, so Autofac hands out that one
        // object everywhere.
        builder.RegisterInstance(ConflictedPushOperationsCountersRegistry.Instance)
            .AsImplementedInterfaces();

        // Every public class assignable to IResolvePushConflict is registered by class and by
        // interface, letting the resolvers factory request a specific resolver by type or all of
        // them through the interface.
        builder
            .RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
            .PublicOnly()
            .Where(x => x.IsClass && typeof(IResolvePushConflict).IsAssignableFrom(x))
            .AsSelf()
            .AsImplementedInterfaces();

        builder
            .RegisterType<PushConflictResolversFactory>()
            .AsImplementedInterfaces();

        builder.RegisterInstance(ConflictedPushOperationsCountersRegistry.Instance)
            .AsImplementedInterfaces();

        // One disabled-notifications store per lifetime scope, so callers in the same scope share
        // it.
        builder.RegisterType<DisabledNotificationsDatabaseStore>()
            .AsImplementedInterfaces()
            .InstancePerLifetimeScope();

        builder.RegisterType<DatabaseNotificationsStoreQueryBuilder>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<ConfigureDisabledSynchronizationRemoteReporter>().AsImplementedInterfaces().SingleInstance();

        builder.RegisterType<RemoteDisabledSynchronizationNotificationReporter>()
            .AsImplementedInterfaces()
            .InstancePerLifetimeScope();
    }

    /// <summary>
    /// Registers the cached fetch phase as FetchCachedRemoteChangesPhase under all its interfaces,
    /// one per lifetime scope.
    /// </summary>
    private void ConfigureFetchPhase(ContainerBuilder builder) =>
        builder.RegisterType<FetchCachedRemoteChangesPhase>().AsImplementedInterfaces().InstancePerLifetimeScope();

    /// <summary>
    /// Builds a separate push chain per user profile from the injected scope. Every CreateForUser
    /// call yields new instances because the resolved services are InstancePerDependency.
    /// </summary>
    private class BackgroundCommandToRemoteStreamBatchPushServiceFactory(ILifetimeScope parentScope) : ICreateCommandToRemoteStreamPushService
    {
        public IPushCommandToRemoteStream CreateForUser(Application.UserProfile userProfile)
        {
            // TypedParameter matches by type, so the profile, the remote batch stream and the
            // committer replace whatever the container would otherwise inject for those parameter
            // types. The committer gets a connection factory tied to this profile's database.
            var pushCommandToRemoteStream = parentScope.Resolve<CommandToRemoteStreamBatchPushService>(
                TypedParameter.From(parentScope.Resolve<TaskManager.Infrastructure.Remoting.IRemoteBatchEventStream>(TypedParameter.From(userProfile))),
                TypedParameter.From(
                    parentScope.Resolve<ICommitEventsStreamsVersion>(TypedParameter.From(userProfile), TypedParameter.From<IDbConnectionFactory>(new UserProfileDbConnectionFactory(userProfile)))
                ));
            // The batch pusher is wrapped in the background service by passing it as the
            // IPushCommandToRemoteStream parameter.
            return parentScope.Resolve<BackgroundCommandToRemoteStreamBatchPushService>(
                TypedParameter.From<IPushCommandToRemoteStream>(pushCommandToRemoteStream));
        }
    }

    /// <summary>
    /// The parameterless Create delegates to the base overload with the captured profile, so each
    /// connection this factory opens is for that profile.
    /// </summary>
    private class UserProfileDbConnectionFactory(Application.UserProfile profile) : UserDbConnectionFactory
    {
        public override System.Data.IDbConnection Create() => Create(profile);
    }

    /// <summary>
    /// Reuses CommittedEventsStreamHeadsRepository unchanged and only overrides the two table names
    /// it queries.
    /// </summary>
    private class LocalCommittedEventsStreamHeadsRepository(
        IDbConnectionFactory dbConnectionFactory,
        ICreateStreamHeadPartitionStampCalculator partitionStampCalculatorFactory,
        System.Collections.Generic.IEnumerable<IMapEventStream> mappers)
        : CommittedEventsStreamHeadsRepository(dbConnectionFactory, partitionStampCalculatorFactory, mappers)
    {
        /// <summary>
        /// The names are already bracket-quoted, so they are used as-is in the base class's SQL.
        /// </summary>
        protected override string EventsTableName => "[events]";
        protected override string StreamsTableName => "[events_streams]";
    }

    /// <summary>
    /// Supplies the remote reporter's base address, read once when this singleton is created; later
    /// configuration changes are not seen.
    /// </summary>
    private class ConfigureDisabledSynchronizationRemoteReporter : IConfigureDisabledSynchronizationRemoteReporter
    {
        public Uri BaseAddress { get; }

        public ConfigureDisabledSynchronizationRemoteReporter(IConfiguration configuration)
        {
            // The colon-separated key reads base_address under the events_stream and remote
            // sections, and the fallback applies when the key is absent. new Uri throws
            // UriFormatException if the value is not an absolute URI.
            BaseAddress = new Uri(configuration.GetValue<string>(
                "events_stream:remote:base_address",
                "http://localhost:5001"));
        }
    }

    /// <summary>
    /// Hands the base factory a configuration action that registers nothing, so command scopes get
    /// no extra registrations.
    /// </summary>
    private class LocalApiCommandDomainEventsObserversRegistryFactory(ILifetimeScope rootScope)
        : CommandDomainEventsObserversRegistryFactory(rootScope, ContainerConfiguration)
    {
        // ReSharper disable once UnusedParameter.Local
        private static readonly Action<ContainerBuilder, ICommand> ContainerConfiguration = (builder, command) => { };
    }
}
