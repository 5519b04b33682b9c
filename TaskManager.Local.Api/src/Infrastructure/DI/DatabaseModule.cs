/*
 * Registers the data-access layer: SQLite connections, the EF Core contexts for materialized
 * views, commands and user invitations, and the factories that create them, plus the changelog and
 * reset query builders. Most connection strings come from the UserProfile resolved in the current
 * scope, so each scope reaches the database of its own profile. The profiles store is the
 * exception; its connection string comes from IConfigureUserProfilesStore. Context options are
 * rebuilt on every resolve, and several contexts are per dependency, so callers must not assume
 * they share an instance unless it is scoped.
 */
using Autofac;
using Autofac.Core;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Diagnostics;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.DataAccess;
using TaskManager.Infrastructure.EF;
using TaskManager.Infrastructure.Issues;
using TaskManager.Infrastructure.Profiles.Disposal;
using TaskManager.Infrastructure.UsersInvitations;
using TaskManager.Local.Api.Infrastructure.DataAccess;
using TaskManager.Local.Api.Infrastructure.DataAccess.UsersInvitations;
using TaskManager.Local.Api.Infrastructure.Synchronization;
using TaskManager.Local.Api.Infrastructure.Users;
using TaskManager.ReadModel;
using Module = Autofac.Module;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class DatabaseModule: Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // This runs when the module loads, before any context is built, so the Id<> converter is
        // known by the time the options below swap in ValueConverterSelectorRegistry as the
        // IValueConverterSelector.
        ValueConverterSelectorRegistry.RegisterGenericConverter(typeof(Id<>), typeof(IdValueConverter<>));
        // Each resolve opens no connection but creates a new SqliteConnection for the scope's
        // profile. Autofac disposes it when the owning lifetime scope ends, because the
        // registration is not marked externally owned.
        builder
            .Register(c =>
            {
                var applicationScope = c.Resolve<UserProfile>();
                return new SqliteConnection(applicationScope.ConnectionString);
            })
            .As<IDbConnection>().InstancePerDependency();
        builder.RegisterType<SqlDbConnectionFactory>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<ProfilesDbConnectionFactory>().AsImplementedInterfaces().InstancePerDependency();

        // This context is scoped, so every resolve within one lifetime scope shares a single
        // instance. It is built with the per-dependency options registered further down.
        builder
            .Register(c => new MaterializedViewsContext(c.Resolve<DbContextOptions<MaterializedViewsContext>>(), c.Resolve<UserProfile>()))
            .AsImplementedInterfaces()
            .AsSelf()
            .InstancePerLifetimeScope();

        // The read context is created once per lifetime scope through the factory, so all
        // consumers in the scope share it. The factory itself hands out a new context on each
        // Create call.
        builder.Register(c =>
        {
            var readDbContextFactory = c.Resolve<ICreateMaterializedViewsReadContext>();
            return readDbContextFactory.Create();
        })
        .As<IMaterializedViewsReadContext>()
        .InstancePerLifetimeScope();

        builder.RegisterType<MaterializedViewsReadContextFactory>().AsImplementedInterfaces().InstancePerDependency();

        // The options for the read context use NoTracking, so query results are not tracked by the
        // change tracker. EF logging goes through the container's ILoggerFactory only when a
        // debugger is attached; otherwise the default logging setup applies.
        builder
            .Register(c =>
            {
                var profile = c.Resolve<UserProfile>();
                var connectionString = profile.ConnectionString;

                var dbContextOptionsBuilder = new DbContextOptionsBuilder<MaterializedViewsReadContext>();
                dbContextOptionsBuilder.ReplaceService<IValueConverterSelector, ValueConverterSelectorRegistry>();

                dbContextOptionsBuilder.UseSqlite(connectionString);
                dbContextOptionsBuilder.UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);

                if (Debugger.IsAttached)
                {
                    dbContextOptionsBuilder.UseLoggerFactory(c.Resolve<ILoggerFactory>());
                }

                return dbContextOptionsBuilder.Options;
            })
            .As<DbContextOptions<MaterializedViewsReadContext>>()
            .InstancePerDependency();

        // These options also set NoTracking, so entities loaded through MaterializedViewsContext
        // are not tracked automatically, even though this is the writable context.
        builder.Register(c =>
        {
            var profile = c.Resolve<UserProfile>();
            var connectionString = profile.ConnectionString;

            var dbContextOptionsBuilder = new DbContextOptionsBuilder<MaterializedViewsContext>();
            dbContextOptionsBuilder.ReplaceService<IValueConverterSelector, ValueConverterSelectorRegistry>();

            dbContextOptionsBuilder.UseSqlite(connectionString);
            dbContextOptionsBuilder.UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);

            if (Debugger.IsAttached)
            {
                dbContextOptionsBuilder.UseLoggerFactory(c.Resolve<ILoggerFactory>());
            }

            return dbContextOptionsBuilder.Options;
        })
            .As<DbContextOptions<MaterializedViewsContext>>()
            .InstancePerDependency();

        // These options neither replace the converter selector nor set a tracking behaviour, so
        // the EF defaults apply, including change tracking.
        builder
            .Register(c =>
            {
                var profile = c.Resolve<UserProfile>();
                var connectionString = profile.ConnectionString;

                var dbContextOptionsBuilder = new DbContextOptionsBuilder<CommandsContext>();

                dbContextOptionsBuilder.UseSqlite(connectionString);

                return dbContextOptionsBuilder.Options;
            })
            .As<DbContextOptions<CommandsContext>>()
            .InstancePerDependency();

        // Every resolve creates a new CommandsContext, so two components never share a unit of
        // work through this registration.
        builder
            .RegisterType<CommandsContext>()
            .AsSelf()
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<AutofacCommandsContextFactory>().AsImplementedInterfaces().InstancePerDependency();

        builder
            .Register(c =>
            {
                var profile = c.Resolve<UserProfile>();
                var connectionString = profile.ConnectionString;

                var dbContextOptionsBuilder = new DbContextOptionsBuilder<UsersInvitationsContext>();
                dbContextOptionsBuilder.ReplaceService<IValueConverterSelector, ValueConverterSelectorRegistry>();

                dbContextOptionsBuilder.UseSqlite(connectionString);

                return dbContextOptionsBuilder.Options;
            })
            .As<DbContextOptions<UsersInvitationsContext>>()
            .InstancePerDependency();

        builder
            .Register(c =>
            {
                var options = c.Resolve<DbContextOptions<UsersInvitationsContext>>();

                return new UsersInvitationsContext(options);
            })
            .As<IUsersInvitationsContext>()
            .InstancePerDependency();

        builder.RegisterType<AutofacUsersInvitationsContextFactory>().AsImplementedInterfaces().InstancePerDependency();

        // Each query builder is exposed under its interfaces and created anew on every resolve.
        builder.RegisterType<LocalMaterializedChangelogResetQueryBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<LocalMaterializedViewsSnapshotsResetQueryBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<LocalConsentedViewStateRestorationQueryBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<LocalRemoveCommandsChangelogQueryBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<LocalApplyCommandsChangelogQueryBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<LocalCommandEventsReversalQueryBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<LocalMarkCommandsAsRevertedQueryBuilder>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<LocalMarkCommandsAsRemovedQueryBuilder>().AsImplementedInterfaces().InstancePerDependency();
    }

    /// <summary>
    /// This factory resolves UserProfile from the lifetime scope it was created in. Each connection
    /// therefore targets that scope's profile, even though the factory itself is per dependency.
    /// </summary>
    class SqlDbConnectionFactory : UserDbConnectionFactory
    {
        readonly ILifetimeScope _parentScope;
        public SqlDbConnectionFactory(ILifetimeScope parentScope) => _parentScope = parentScope;
        public override IDbConnection Create()
        {
            var userProfile = _parentScope.Resolve<UserProfile>();
            return Create(userProfile);
        }
    }

    /// <summary>
    /// A single Create serves both interfaces. It builds a SqliteConnection from the profiles-store
    /// configuration and not from UserProfile, so it does not depend on any user scope.
    /// </summary>
    class ProfilesDbConnectionFactory : ICreateProfilesDbConnection, ICreateUsersDestructionDbConnection
    {
        readonly IConfigureUserProfilesStore _configuration;
        public ProfilesDbConnectionFactory(IConfigureUserProfilesStore configuration) => _configuration = configuration;
        public IDbConnection Create() => new SqliteConnection(_configuration.ConnectionString);
    }

    class MaterializedViewsReadContextFactory: ICreateMaterializedViewsReadContext
    {
        readonly ILifetimeScope _parentScope;

        public MaterializedViewsReadContextFactory(ILifetimeScope parentScope) => _parentScope = parentScope;
        /// <summary>
        /// This builds the same context as the scoped IMaterializedViewsReadContext registration,
        /// but it returns a new instance on each call, using fresh options and the scope's
        /// UserProfile.
        /// </summary>
        public IMaterializedViewsReadContext Create()
        {
            var options = _parentScope.Resolve<DbContextOptions<MaterializedViewsReadContext>>();
            var applicationScope = _parentScope.Resolve<UserProfile>();

            return new MaterializedViewsReadContext(options, applicationScope);
        }
    }
}
