/*
 * Starts a child Autofac lifetime scope, tagged "user-database-cs", in which database access
 * points at the given SQLite connection string. That covers raw IDbConnection, the connection
 * factory interfaces, and EF Core options for the materialized-views read context, the
 * materialized-views context and the commands context. Registrations in the child scope take
 * precedence over the parent's, so services resolved from the returned scope use this database.
 * The caller owns the returned scope and must dispose it.
 */
using System.Data;
using Autofac;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.DataAccess;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.DataAccess;
using TaskManager.Infrastructure.EF;
using TaskManager.Local.Api.Infrastructure.DataAccess;
using Debugger = System.Diagnostics.Debugger;

namespace TaskManager.Local.Api.Infrastructure.ApplicationUpdates;

public static class UserLifetimeScopeExtensions
{
    public static ILifetimeScope OverwriteUserDatabaseConnectionString(this ILifetimeScope rootScope, string connectionString)
    {
        return rootScope.BeginLifetimeScope("user-database-cs", builder =>
        {
            // InstancePerDependency hands out a new, unopened SqliteConnection on every resolve.
            // Opening and disposing it is left to the consumer.
            builder.Register(c => new SqliteConnection(connectionString))
                .As<IDbConnection>()
                .InstancePerDependency();
            
            // A single factory instance serves the whole scope. AsImplementedInterfaces exposes it
            // as both IDbConnectionFactory and ICreateCommandsDbConnection.
            var dbConnectionFactory = new OverridenSqliteDbConnectionFactory(connectionString);
            builder.RegisterInstance(dbConnectionFactory)
                .AsImplementedInterfaces();

            builder.Register(c =>
                {
                    // The read context replaces EF's value converter selector with
                    // ValueConverterSelectorRegistry and sets NoTracking, so the entities it
                    // returns are not change-tracked.
                    var builder = new DbContextOptionsBuilder<MaterializedViewsReadContext>()
                        .ReplaceService<IValueConverterSelector, ValueConverterSelectorRegistry>()
                        .UseSqlite(connectionString)
                        .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);

                    // EF logging is wired to the application's logger factory only while a
                    // debugger is attached at the moment the options are built.
                    if (Debugger.IsAttached)
                    {
                        builder = builder.UseLoggerFactory(c.Resolve<ILoggerFactory>());
                    }

                    return builder.Options;
                })
                .As<DbContextOptions<MaterializedViewsReadContext>>()
                .InstancePerDependency();

            builder.Register(c =>
                {
                    // Same converter replacement as the read context, but EF's default tracking
                    // behaviour is kept.
                    var builder = new DbContextOptionsBuilder<MaterializedViewsContext>()
                        .ReplaceService<IValueConverterSelector, ValueConverterSelectorRegistry>()
                        .UseSqlite(connectionString);
                    
                    if (Debugger.IsAttached)
                    {
                        builder = builder.UseLoggerFactory(c.Resolve<ILoggerFactory>());
                    }
                    
                    return builder.Options;
                })
                .As<DbContextOptions<MaterializedViewsContext>>()
                .InstancePerDependency();
            
            builder.Register(c =>
                {
                    // The commands context gets only the connection string, with no converter
                    // replacement and no debug logging.
                    var builder = new DbContextOptionsBuilder<CommandsContext>()
                        .UseSqlite(connectionString);
                    
                    return builder.Options;
                })
                .As<DbContextOptions<CommandsContext>>()
                .InstancePerDependency();

        });  
    }

    /// <summary>
    /// Every Create call returns a new, unopened SqliteConnection built from the captured
    /// connection string.
    /// </summary>
    private class OverridenSqliteDbConnectionFactory(string connectionString) : IDbConnectionFactory, ICreateCommandsDbConnection
    {
        public IDbConnection Create()
        {
            return new SqliteConnection(connectionString);
        }
    }
}
