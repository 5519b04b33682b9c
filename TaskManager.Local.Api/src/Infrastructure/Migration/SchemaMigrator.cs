/*
 * Brings the user's schema up to date by running each migration step class from the client API
 * assembly that has no row yet in the Migrations table. Steps run in the sorted order of their
 * class names. Each step runs in its own child DI scope, and its materialized view changes are
 * saved under a correlation token from the state changes log. The step's name is then recorded and
 * the change is marked finished. Once the loop completes, the user profile is marked as upgraded.
 */
using Autofac;
using Dapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Client.Api.Migration;
using TaskManager.Common;
using TaskManager.Infrastructure.Views;
using TaskManager.Local.Api.Infrastructure.DI;

namespace TaskManager.Local.Api.Infrastructure.Migration
{
    public class SchemaMigrator : IMigrateSchema
    {
        /// <summary>
        /// Built once, when the type is first used: concrete IMigrationStep classes keyed by class
        /// name and sorted by the default string comparer. That sort sets the run order, so a step
        /// named A1 runs before B1. Two such classes with the same name make ToDictionary throw
        /// during type initialization.
        /// </summary>
        private static readonly IDictionary<string, Type> MigrationStepsTypes =
            new SortedDictionary<string, Type>(TaskmanAssemblies.ClientApi
                .GetTypes()
                .Where(x => x.IsClass && !x.IsAbstract && typeof(IMigrationStep).IsAssignableFrom(x))
                .ToDictionary(x => x.Name, x => x));

        private readonly ILifetimeScope _lifetimeScope; 
        private readonly System.Data.IDbConnection _db;
        private readonly TaskManager.Application.UserProfile _userProfile;
        private readonly Microsoft.Extensions.Logging.ILogger _logger;

        public SchemaMigrator(
            ILifetimeScope lifetimeScope,
            System.Data.IDbConnection db,
            TaskManager.Application.UserProfile userProfile, ILoggerFactory loggerFactory)
        {
            _lifetimeScope = lifetimeScope;
            _db = db;
            _userProfile = userProfile;
            _logger = loggerFactory.CreateLogger("UserSchemaMigrator");
        }
        
        public void Migrate(ApplicationInfo applicationInfo)
        {
            _logger.LogDebug("Beginning migration");
            
            foreach (var migrationTypeEntry in MigrationStepsTypes)
            {
                _logger.LogDebug("Checking if migration {MigrationName} is required", migrationTypeEntry.Key);
                
                // The class name is the only key checked, so a step class that is renamed runs
                // again.
                if (_db.QuerySingleOrDefault("select Name from Migrations where Name = @name", new { name = migrationTypeEntry.Key }) is not null)
                {
                    // Migration already executed. Skipping.
                    _logger.LogDebug("Migration {MigrationName} already performed, skipping", migrationTypeEntry.Key);
                    continue;
                }

                _logger.LogDebug("Executing migration {MigrationName}", migrationTypeEntry.Key);
                using (var step = _lifetimeScope.BeginLifetimeScope())
                {
                    var migrationStep = (IMigrationStep)step.Resolve(migrationTypeEntry.Value);
                    var materializedViewsUnitOfWork = step.Resolve<IMaterializedViewsUnitOfWork>();
                    var stateChangesLog = step.Resolve<TaskManager.Infrastructure.Synchronization.StateChanges.StateChangesLog>();

                    migrationStep.Migrate(applicationInfo);

                    var correlationToken = stateChangesLog.RecordChangeForUser(_userProfile.UserId, "schema-migration");

                    materializedViewsUnitOfWork.SaveChanges(new MaterializedViewsChangeDescriptor
                    {
                        CorrelationToken = correlationToken
                    });

                    // This row is written only after the step ran and its view changes were saved.
                    // A step that throws earlier is not recorded, so it runs again on the next
                    // Migrate call. The exception also stops later steps and skips MarkAsUpgraded.
                    _db.Execute("insert into Migrations(Name, ExecutedAt)values (@name, @executedAt)",
                        new
                        {
                            name = migrationTypeEntry.Key,
                            executedAt = ApplicationTime.UtcNow
                        });

                    stateChangesLog.MarkChangeFinished(_userProfile.UserId, correlationToken);
                }

                _logger.LogDebug("Migration {MigrationName} executed", migrationTypeEntry.Key);
            }

            _userProfile.MarkAsUpgraded();
        }
    }
}
