/*
 * Migrates SQLite user databases to a new application version in two phases, working on copies so
 * that live files are replaced only at the end. PrepareUsersDatabases migrates a template database
 * and a temporary copy of each user's database, leaving versioned files named like
 * template_9_35.db and local_9_35.db. RolloverUsersDatabases later moves those versioned files
 * over the live ones after an integrity check, then stores the version in ApplicationDatabase. The
 * versioned file names, built the same way in both phases, are the only link between them, so
 * preparing a version must come before rolling it over. HasMinimalAllowedDbVersion and
 * RequiresMigration let a caller decide whether to run either phase, and the minimum version they
 * compare against is static, shared by every instance.
 */
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Autofac;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Client.Api.Common.ApplicationData;
using TaskManager.Client.Api.Migration;
using TaskManager.Common;
using TaskManager.Common.Extensions.Task;
using TaskManager.DB;
using TaskManager.Domain.Users;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Infrastructure.DI;
using TaskManager.Local.Api.Infrastructure.Users;

namespace TaskManager.Local.Api.Infrastructure.ApplicationUpdates;

internal class ApplicationDatabaseUpdater
{
    private readonly ILogger _logger;
    private readonly IUserProfilesService _userProfiles;
    private readonly ApplicationDatabase _applicationDatabase;
    private readonly IWebHostEnvironment _environment;
    private readonly ILifetimeScope _rootLifetimeScope;
    private readonly ApplicationInfo _applicationInfo;
    private readonly IConfigureUserProfiles _userProfilesConfiguration;
    private readonly IMigrateUserApplicationData _userApplicationDataMigrator;
    private readonly IUserProfilesStore _profilesStore;
    
    /// <summary>
    /// Captures everything after "Data Source=" up to the end of the string, case-insensitively and
    /// with any whitespace between the two words; callers then strip surrounding double quotes from
    /// the captured text.
    /// </summary>
    private static readonly Regex DataSourceRegex = new Regex(@"Data\s+Source=(.+)", RegexOptions.IgnoreCase);
    /// <summary>
    /// Static, so the first instance built in the process fixes the value and later instances skip
    /// the configuration lookup entirely.
    /// </summary>
    private static Version MinAllowedAppDbVersion;

    public ApplicationDatabaseUpdater(
        IUserProfilesService userProfiles,
        ApplicationDatabase applicationDatabase,
        IWebHostEnvironment environment,
        ILoggerFactory loggerFactory,
        ILifetimeScope rootLifetimeScope,
        ApplicationInfo applicationInfo,
        IConfigureUserProfiles userProfilesConfiguration,
        IMigrateUserApplicationData userApplicationDataMigrator,
        IUserProfilesStore profilesStore,
        IConfiguration configuration)
    {
        _userProfiles = userProfiles;
        _applicationDatabase = applicationDatabase;
        _environment = environment;
        _rootLifetimeScope = rootLifetimeScope;
        _applicationInfo = applicationInfo;
        _userProfilesConfiguration = userProfilesConfiguration;
        _userApplicationDataMigrator = userApplicationDataMigrator;
        _profilesStore = profilesStore;
        // Every message from this class is written under this one category, whatever phase
        // produces it.
        _logger = loggerFactory.CreateLogger("Migrations.UserProfile");
        
        // A null check instead of a static initializer, because the override needs the environment
        // and configuration that only the constructor receives.
        if (MinAllowedAppDbVersion == null)
        {
            MinAllowedAppDbVersion = new Version(9, 34);

            // Configuration can override the minimum only outside production; in production the
            // built-in 9.34 always stands.
            if (!environment.IsProduction())
            {
                var minDbVersion = configuration.GetValue<string>("application:requirements:min-db-version");
                _logger.LogDebug("Read required minimal db version " + (minDbVersion ?? "<null>"));
            
                // A missing, empty or unparsable value keeps the built-in minimum without
                // reporting an error; only the raw value is logged beforehand.
                if (!string.IsNullOrEmpty(minDbVersion)
                    && Version.TryParse(minDbVersion, out var minVersion))
                {
                    _logger.LogDebug("Overriding required minimal db version " + minVersion);
                    MinAllowedAppDbVersion = minVersion;
                }
            }
        }
    }
    
    /// <summary>
    /// Caches one LoggerMessage delegate per message so templates are parsed once. Every EventId
    /// uses id 0, so messages are told apart by the event name only.
    /// </summary>
    private static class Log
    {
        private static readonly Action<ILogger, string, Exception> _alreadyUpdatedMessage =
            LoggerMessage.Define<string>(LogLevel.Debug, 
                new EventId(0, nameof(AlreadyUpdated)), 
                "Application database version {databaseVersion} is up-to-date");

        public static void AlreadyUpdated(ILogger logger, Version schemaVersion)
        {
            // Passing null! as the exception argument tells the delegate no exception belongs to
            // this entry.
            _alreadyUpdatedMessage(logger, schemaVersion.ToString(), null!);
        }

        private static readonly Action<ILogger, Version, Version, Exception> _verifyMigrationStateMessage =
            LoggerMessage.Define<Version, Version>(LogLevel.Debug,
                new EventId(0, "MigrationStateVerification"), 
                "Verifying database migration state, version {Version} against appDbVersion {AppDbVersion}");

        public static void VerifyMigrationState(ILogger logger, Version version, Version appDbVersion)
        {
            _verifyMigrationStateMessage(logger, version, appDbVersion, null!);
        }
        
        private static readonly Action<ILogger, Id<User>, string, Exception> _verifyUserMigrationStateMessage =
            LoggerMessage.Define<Id<User>, string>(LogLevel.Trace,
                new EventId(0, "MigrationStateVerification"), 
                "Verifying database migration state for user {userId}({userDisplayName})");

        public static void VerifyUserMigrationState(ILogger logger, UserProfile profile)
        {
            _verifyUserMigrationStateMessage(logger, profile.UserId, profile.DisplayName, null!);
        }
        
        private static readonly Action<ILogger, Exception> _migrationStateVerificationFailedMessage =
            LoggerMessage.Define(LogLevel.Critical,
                new EventId(0, "MigrationStateVerification"), 
                "Migration state verification failed");

        public static void MigrationStateVerificationFailed(ILogger logger, Exception exception)
        {
            _migrationStateVerificationFailedMessage(logger, exception);
        }
        
        private static readonly Action<ILogger, int, Exception> _migratingUsersMessage =
            LoggerMessage.Define<int>(LogLevel.Trace, 
                new EventId(0, nameof(MigratingUsers)), 
                "Migrating {profilesCount} user profiles");

        /// <summary>
        /// Count() enumerates the profiles once here, separately from the caller's own loop over
        /// the same sequence.
        /// </summary>
        public static void MigratingUsers(ILogger logger, IEnumerable<UserProfile> profiles)
        {
            _migratingUsersMessage(logger, profiles.Count(), null!);
        }
        
        private static readonly Action<ILogger, Exception> _updateFailedMessage =
            LoggerMessage.Define(LogLevel.Critical, 
                new EventId(0, "UpdateFailed"), 
                "Application schema update failed");

        public static void MigrationFailed(ILogger logger, Exception exception)
        {
            _updateFailedMessage(logger, exception);
        }
        
        private static readonly Action<ILogger, Id<User>, string, Exception> _updatingUserDatabaseMessage =
            LoggerMessage.Define<Id<User>, string>(LogLevel.Trace, 
                new EventId(0, "UpdatingUserDatabase"), 
                "Updating application database for user {userId}({userDisplayName})");

        private static readonly Action<ILogger, Id<User>, string, Exception> _migratingDbSchemaMessage =
            LoggerMessage.Define<Id<User>, string>(LogLevel.Information, 
                new EventId(0, "DatabaseSchemaMigration"), 
                "Migrating database schema for user {userId}({userDisplayName})");

        public static void PerformingDbMigration(ILogger logger, UserProfile profile)
        {
            _migratingDbSchemaMessage(logger, profile.UserId, profile.DisplayName, null!);
        }

        public static void MigratingUser(ILogger logger, UserProfile profile)
        {
            _updatingUserDatabaseMessage(logger, profile.UserId, profile.DisplayName, null!);
        }

        private static readonly Action<ILogger, int, Exception> _rollingOverUserDatabasesMessage =
            LoggerMessage.Define<int>(LogLevel.Trace, 
                new EventId(0, nameof(RollingOverUsersDatabases)), 
                "Rolling over databases for {profilesCount} users");

        public static void RollingOverUsersDatabases(ILogger logger, IEnumerable<UserProfile> profiles)
        {
            _rollingOverUserDatabasesMessage(logger, profiles.Count(), null!);
        }
        
        private static readonly Action<ILogger, Id<User>, string, Exception> _rollingOverUserDatabaseMessage =
            LoggerMessage.Define<Id<User>, string>(LogLevel.Trace, 
                new EventId(0, "RollingOverUserDatabases"), 
                "Rolling over database for user {userId}({userDisplayName})");

        public static void RollingOverUserDatabase(ILogger logger, UserProfile profile)
        {
            _rollingOverUserDatabaseMessage(logger, profile.UserId, profile.DisplayName, null!);
        }

        private static readonly Action<ILogger, Id<User>, string, Exception> _undefinedDataSourceMessage =
            LoggerMessage.Define<Id<User>, string>(LogLevel.Warning, 
                new EventId(0, "UndefinedDataSource"), 
                "Undefined data source for user {userId}({userDisplayName})");

        public static void DataSourceNotFound(ILogger logger, UserProfile profile)
        {
            _undefinedDataSourceMessage(logger, profile.UserId, profile.DisplayName, null!);
        }

        private static readonly Action<ILogger, Id<User>, string, string, Exception> _notExistingAppVersionDatabaseMessage =
            LoggerMessage.Define<Id<User>, string, string>(LogLevel.Debug, 
                new EventId(0, "AppVersionDatabaseNotExists"), 
                "Cannot find user database {userId}({userDisplayName}) for version {version}");

        public static void AppVersionDatabaseNotFound(ILogger logger, UserProfile profile, Version version)
        {
            _notExistingAppVersionDatabaseMessage(
                logger, profile.UserId, profile.DisplayName, version.ToString(), null!);
        }

        private static readonly Action<ILogger, Exception> _rolloverFailedMessage =
            LoggerMessage.Define(LogLevel.Critical, 
                new EventId(0, "RolloverFailed"), 
                "Users databases rollover failed");

        public static void RollingOverUsersDatabasesFailed(ILogger logger, Exception exception)
        {
            _rolloverFailedMessage(logger, exception);
        }

        private static readonly Action<ILogger, string, Id<User>, string, Exception> _removeJournalFileMessage =
            LoggerMessage.Define<string, Id<User>, string>(LogLevel.Information, 
                new EventId(0, nameof(RemoveJournalFile)), 
                "Remove journal file {filePath} for user {userId}({userDisplayName})");

        public static void RemoveJournalFile(ILogger logger, UserProfile profile, string journalFilePath)
        {
            _removeJournalFileMessage(logger, journalFilePath, profile.UserId, profile.DisplayName, null!);
        }

        private static readonly Action<ILogger, string, Id<User>, string, Exception> _invalidDatabaseSchemaMessage =
            LoggerMessage.Define<string, Id<User>, string>(LogLevel.Critical, 
                new EventId(0, "InvalidDatabaseSchemaVersion"), 
                "Database file {filePath} for user {userId}({userDisplayName}) is malformed");

        public static void AppVersionDatabaseHasInvalidSchema(ILogger logger, UserProfile profile, string appVersionDbPath)
        {
            _invalidDatabaseSchemaMessage(logger, appVersionDbPath, 
                profile.UserId, profile.DisplayName, null!);
        }

        private static readonly Action<ILogger, string, long, Exception> _databaseSchemaVerificationTimingMessage =
            LoggerMessage.Define<string, long>(LogLevel.Debug, 
                new EventId(0, "DatabaseSchemaVerificationTiming"), 
                "Verification of database file {filePath} took {elapsedTime} ms");

        public static void AppVersionDatabaseValidationTime(ILogger logger, string filePath, in long elapsedMilliseconds)
        {
            _databaseSchemaVerificationTimingMessage(logger, filePath, elapsedMilliseconds, null!);
        }
        
        private static readonly Action<ILogger, string, string, Exception> _tooOldDbVersionMessage =
            LoggerMessage.Define<string, string>(LogLevel.Critical, 
                new EventId(0, nameof(TooOldDbVersion)), 
                "Db version {version} is not supported (min {minVersion}), migration failed");

        public static void TooOldDbVersion(ILogger logger, Version applicationDatabaseVersion, Version minRequiredVersion)
        {
            _tooOldDbVersionMessage(logger, applicationDatabaseVersion.ToString(), minRequiredVersion.ToString(), null!);
        }

        /// <summary>
        /// The level is held in a named constant so the IsEnabled check in CheckingAppDbVersion
        /// tests the same level the delegate was defined with.
        /// </summary>
        private const LogLevel CheckingAppDbVersionLoggingLevel = LogLevel.Trace;
        private static readonly Action<ILogger, Exception> CheckingAppDbVersionMessage =
            LoggerMessage.Define(CheckingAppDbVersionLoggingLevel,
                new EventId(0, nameof(CheckingAppDbVersion)),
                "Checking if db version is greater than minimal required");
        
        private static readonly LogLevel _verifyingDbVersionLoggingLevel = LogLevel.Debug;
        private static readonly Action<ILogger, string, string, Exception> _verifyingDbVersionMessage =
            LoggerMessage.Define<string, string>(_verifyingDbVersionLoggingLevel,
                new EventId(0, nameof(VerifyingDbVersion)),
                "Verifying db version {dbVersion}, with minimal required {minimalDbVersion}");

        /// <summary>
        /// Checking IsEnabled first skips invoking the delegate when Trace is off.
        /// </summary>
        public static void CheckingAppDbVersion(ILogger logger)
        {
            if (logger.IsEnabled(CheckingAppDbVersionLoggingLevel))
            {
                CheckingAppDbVersionMessage(logger, null!);
            }
        }

        private static readonly LogLevel _dbNotInitializedLoggingLevel = LogLevel.Trace;
        private static readonly Action<ILogger, Exception> _dbNotInitializedMessage =
            LoggerMessage.Define(_dbNotInitializedLoggingLevel,
                new EventId(0, nameof(DbNotInitialized)),
                "Database is not initialized yet, allowing update");

        public static void DbNotInitialized(ILogger logger)
        {
            if (logger.IsEnabled(_dbNotInitializedLoggingLevel))
            {
                _dbNotInitializedMessage(logger, null!);
            }
        }
        
        /// <summary>
        /// Converts both versions to strings only after the level check passes, so disabled Debug
        /// logging costs no formatting.
        /// </summary>
        public static void VerifyingDbVersion(ILogger logger, Version dbVersion, Version minAllowedAppDbVersion)
        {
            if (logger.IsEnabled(_verifyingDbVersionLoggingLevel))
            {
                _verifyingDbVersionMessage(logger, dbVersion.ToString(), minAllowedAppDbVersion.ToString(), null!);
            }
        }

        private static readonly LogLevel _skipDbVersionVerificationForDevEnvironmentLoggingLevel = LogLevel.Trace;
        private static readonly Action<ILogger, Exception> _skipDbVersionVerificationForDevEnvironmentMessage =
            LoggerMessage.Define(_skipDbVersionVerificationForDevEnvironmentLoggingLevel,
                new EventId(0, nameof(SkipDbVersionVerificationForDevEnvironment)),
                "Dev environment, db version verification skipped");

        public static void SkipDbVersionVerificationForDevEnvironment(ILogger logger)
        {
            if (logger.IsEnabled(_skipDbVersionVerificationForDevEnvironmentLoggingLevel))
            {
                _skipDbVersionVerificationForDevEnvironmentMessage(logger, null!);
            }
        }

        private const LogLevel _forcingMigrationForNewApplicationLoggingLevel = LogLevel.Trace;
        private static readonly Action<ILogger, Exception> _forcingMigrationForNewApplicationMessage =
            LoggerMessage.Define(_forcingMigrationForNewApplicationLoggingLevel,
                new EventId(0, nameof(ForcingMigrationForNewApplication)),
                "Forcing migration for new application");

        public static void ForcingMigrationForNewApplication(ILogger logger)
        {
            if (logger.IsEnabled(LogLevel.Trace))
            {
                _forcingMigrationForNewApplicationMessage(logger, null!);
            }
        }
    }

    /// <summary>
    /// Returns true when there is nothing to do or all databases were prepared, and false after the
    /// first failure. Live user databases are never replaced here; only versioned copies are
    /// written for RolloverUsersDatabases to swap in.
    /// </summary>
    public bool PrepareUsersDatabases(Version version)
    {
        using (ActivityScope.Start("prepare-users-database"))
        {
            // All three conditions must hold to skip. Example: stored version 9.40 against
            // requested 9.35 in production returns early, while the same pair in development runs
            // the whole preparation again.
            if (_applicationDatabase.Version != ApplicationDatabase.NewEmptyApplicationDbVersion
                && _applicationDatabase.Version >= version
                && !_environment.IsDevelopment())
            {
                Log.AlreadyUpdated(_logger, _applicationDatabase.Version);
                return true;
            }

            // Writes a console line every 20 seconds so a long migration still shows activity; a
            // failure to write is ignored so it cannot affect the migration.
            var heartbeatTimer = new System.Timers.Timer();
            heartbeatTimer.Interval = TimeSpan.FromSeconds(20).TotalMilliseconds;
            heartbeatTimer.Elapsed += (sender, args) =>
            {
                try
                {
                    Console.WriteLine("Users databases migration heartbeat");
                }
                catch
                {
                    // ignore
                }
            };

            try
            {
                // The template is prepared before the timer starts, so its migration runs without
                // heartbeat output. Its own errors are swallowed inside PrepareTemplateDatabase
                // except a failure to create its migrations folder, which reaches the catch below.
                PrepareTemplateDatabase(version);
                heartbeatTimer.Start();

                var profiles = _userProfiles.GetAll();

                Log.MigratingUsers(_logger, profiles);

                // Each profile is awaited synchronously, so databases are migrated one at a time,
                // and an exception from any profile ends the loop with later profiles untouched.
                foreach (var profile in profiles)
                {
                    PrepareUserDatabase(version, profile).IgnoreCapturedContext().Wait();
                }
            }
            catch (Exception exception)
            {
                // Exceptions from Wait arrive here wrapped in an AggregateException; the method
                // logs them and reports failure instead of rethrowing.
                Log.MigrationFailed(_logger, exception);
                return false;
            }
            finally
            {
                // Runs on success and failure alike, so the heartbeat never outlives the
                // migration.
                heartbeatTimer.Stop();
                heartbeatTimer.Dispose();
            }
            return true;
        }
    }

    /// <summary>
    /// Uses the default naming, which puts local_&lt;version&gt;.db in the folder of the profile's
    /// own database file.
    /// </summary>
    public Task PrepareUserDatabase(Version version, UserProfile profile)
    {
        return PrepareUserDatabase(version, profile, GetAppVersionDbPath);
    }
    
    /// <summary>
    /// Works on a temporary copy, so the profile's live database is only read. Schema migration
    /// always runs on the copy, while data migration runs only for profiles the store has not yet
    /// marked as upgraded; the finished copy is written to the path that buildAppVersionDbPath
    /// returns.
    /// </summary>
    public async Task PrepareUserDatabase(Version version, UserProfile profile, Func<UserProfile, Version, string> buildAppVersionDbPath)
    {
        string tempDbPath = null;
        try
        {
            // Assigned inside the try so that the finally block can delete the copy even when a
            // later step throws.
            tempDbPath = InitializeTempDb(profile);

            Log.MigratingUser(_logger, profile);
            
            // Pooling is off so that closing each connection releases the file, which the copy and
            // delete at the end of this method need.
            var connectionString = "Data Source=" + tempDbPath + ";Pooling=false";
            Log.PerformingDbMigration(_logger, profile);
            PerformDBSchemaMigration(connectionString);

            // The stored profile, not the passed one, decides whether data migration is needed;
            // UserId must have a value here.
            var profileStored = await _profilesStore.GetByUserIdAsync(profile.UserId!.Value);
            if (!profileStored.HasSchemaUpgraded)
            {
                // The child scope resolves its user database connection to the temporary copy, so
                // the data migrator changes the copy rather than the live file.
                using (var userDbScope = _rootLifetimeScope.BeginUserLifetimeScope("ping:application-data-migrator", profile)
                    .OverwriteUserDatabaseConnectionString(connectionString))
                {
                    _userApplicationDataMigrator.Migrate(userDbScope, profile, _applicationInfo);
                }
            
                // Marking the profile stops later runs from repeating the data migration; rebuild
                // views are reset in the same step.
                _profilesStore.MarkAsUpgraded(profile);
                _profilesStore.ResetRebuildViews(profile);
            }

            // With the default builder, a user database at /data/u1/local.db and version 9.35
            // gives /data/u1/local_9_35.db.
            var appVersionDbPath = buildAppVersionDbPath(profile, version);

            // overwrite
            File.Copy(tempDbPath, appVersionDbPath, overwrite: true);
        }
        finally
        {
            // tempDbPath stays null when the copy was never made, in which case nothing is
            // deleted; a failed delete is ignored so it cannot hide an exception from the try.
            if (!string.IsNullOrEmpty(tempDbPath))
            {
                try
                {
                    File.Delete(tempDbPath);
                }
                catch
                {
                    // ignore
                }
            }
        }
    }

    private class TemplateUserProfile : NullUserProfile
    {
        public TemplateUserProfile(string basePath, string connectionString)
        {
            BasePath = basePath;
            DisplayName = "template-user";
            ConnectionString = connectionString;
        }
    }

    /// <summary>
    /// Migrates a working copy of BasePath/template.db and publishes it as
    /// template_&lt;version&gt;.db for RolloverTemplateDb to pick up. Apart from a failure to
    /// create the migrations folder, any error is logged and swallowed, so user databases are still
    /// prepared when the template fails.
    /// </summary>
    private void PrepareTemplateDatabase(Version version)
    {
        var templateDbPath = Path.Join(_userProfilesConfiguration.BasePath, "template.db");

        var templateDbMigrationsPath = Path.Join(_userProfilesConfiguration.BasePath, "migrations");
        // Unlike the later steps, a failure here is rethrown, which makes PrepareUsersDatabases
        // return false before any user is processed.
        if (!Directory.Exists(templateDbMigrationsPath))
        {
            try
            {
                Directory.CreateDirectory(templateDbMigrationsPath);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Cannot create template db migrations folder");
                throw;
            }
        }
            
        // A fresh GUID name per run keeps each working copy apart from leftovers of earlier runs.
        var templateDbMigrationPath = Path.Join(templateDbMigrationsPath, Guid.NewGuid().ToString("N"));
        // When no template.db exists yet, nothing is copied and the schema migration starts from a
        // file that does not yet exist at the working path.
        if (File.Exists(templateDbPath))
        {
            File.Copy(templateDbPath, templateDbMigrationPath);
        }
        
        try
        {
            var connectionString = "Data Source=" + templateDbMigrationPath + ";Pooling=false";
            var templateUserProfile = new TemplateUserProfile(_userProfilesConfiguration.BasePath, connectionString);

            Log.MigratingUser(_logger, templateUserProfile);

            var dbVersionFilePath = Path.Join(
                _userProfilesConfiguration.BasePath,
                "template" + $"_{version.ToString().Replace('.', '_')}.db");

            Log.PerformingDbMigration(_logger, templateUserProfile);
            PerformDBSchemaMigration(connectionString);
            
            using (var userDbScope = _rootLifetimeScope.BeginUserLifetimeScope("ping:application-data-migrator", templateUserProfile)
                .OverwriteUserDatabaseConnectionString(connectionString))
            {
                // Clears the commands_queue table before data migration; any failure, such as the
                // table being absent, is ignored.
                try
                {
                    using (var db = userDbScope.Resolve<IDbConnection>())
                    {
                        db.Execute("DELETE FROM commands_queue");
                    }
                }
                catch
                {
                    /* ignore */
                }
                
                _userApplicationDataMigrator.Migrate(userDbScope, templateUserProfile, _applicationInfo);
            }
            
            // Replaces any template file already prepared for the same version.
            File.Move(templateDbMigrationPath, dbVersionFilePath, overwrite: true);
        }
        catch (Exception exception)
        {
            // Logs and returns normally, so a failed template migration does not stop
            // PrepareUsersDatabases.
            Log.MigrationFailed(_logger, exception);
        }
    }

    /// <summary>
    /// Swaps in the versioned files written by PrepareUsersDatabases. Profiles without a versioned
    /// file are skipped, while a missing data source or a failed integrity check stops the loop
    /// with false; profiles handled before that point stay swapped and the stored version is not
    /// updated.
    /// </summary>
    public bool RolloverUsersDatabases(Version version)
    {
        using (ActivityScope.Start("database-roll-over"))
        {
            if (_applicationDatabase.Version != ApplicationDatabase.NewEmptyApplicationDbVersion
                && _applicationDatabase.Version >= version
                && !_environment.IsDevelopment())
            {
                Log.AlreadyUpdated(_logger, _applicationDatabase.Version);
                return true;
            }

            try
            {
                // A missing versioned template is only logged, so user rollover continues without
                // it.
                RolloverTemplateDb(version);

                var profiles = _userProfiles.GetAll();

                Log.RollingOverUsersDatabases(_logger, profiles);

                foreach (var profile in profiles)
                {
                    Log.RollingOverUserDatabase(_logger, profile);

                    // The same parsing is used in InitializeTempDb and RequiresMigration, so all
                    // of them find the same file for a profile.
                    var match = DataSourceRegex.Match(profile.ConnectionString);
                    if (!match.Success)
                    {
                        Log.DataSourceNotFound(_logger, profile);
                        // Returns at once; databases of earlier profiles have already been
                        // replaced and are not restored.
                        return false;
                    }
                    
                    // Example: Data Source="/data/u1/local.db" gives /data/u1/local.db and the
                    // journal path /data/u1/local.db-journal.
                    var userDatabaseFilePath = match.Groups[1].Value.Trim('"');
                    var userDatabaseJournalFilePath = userDatabaseFilePath + "-journal";
                    var appVersionDbPath = GetDatabaseFilePathForVersion(userDatabaseFilePath, version);

                    // A profile with no prepared file keeps its current database, and the loop
                    // moves on to the next profile.
                    if (!File.Exists(appVersionDbPath))
                    {
                        Log.AppVersionDatabaseNotFound(_logger, profile, version);
                        continue;
                    }
                    
                    // An exception from the check, such as a file that is not a database, is not
                    // caught here and ends in the outer catch, which also returns false.
                    var isSchemaValid = VerifySqliteDatabaseSchema(appVersionDbPath);
                    if (!isSchemaValid)
                    {
                        Log.AppVersionDatabaseHasInvalidSchema(_logger, profile, appVersionDbPath);
                        return false;
                    }
                    
                    // A leftover rollback journal belongs to the old database file. It has to be
                    // deleted before the new file takes that name, or SQLite could apply it to the
                    // new file, and only after the integrity check, so a failed check leaves the
                    // old database its journal.
                    if (File.Exists(userDatabaseJournalFilePath))
                    {
                        Log.RemoveJournalFile(_logger, profile, userDatabaseJournalFilePath);
                        File.Delete(userDatabaseJournalFilePath);
                    }

                    // Overwrites the live database with the migrated copy; the versioned file no
                    // longer exists afterwards.
                    File.Move(appVersionDbPath, userDatabaseFilePath, overwrite: true);
                }

                // Synchronization is restored only once every profile was processed without an
                // early return or exception.
                _userProfiles.RestoreSynchronization();

                // Recording the version makes later calls with this version return early outside
                // development.
                _applicationDatabase.Version = version;
            }
            catch (Exception exception)
            {
                Log.RollingOverUsersDatabasesFailed(_logger, exception);
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Returns true only when SQLite's integrity check reports "ok", and logs how long the check
    /// took.
    /// </summary>
    private bool VerifySqliteDatabaseSchema(string filePath)
    {
        // The path is quoted so that a path containing separator characters stays one value;
        // Pooling is off so the file is released before it is moved.
        var connectionString = "Data Source=\"" + filePath + "\";Pooling=false";

        bool valid = false;

        using (var db = new SqliteConnection(connectionString))
        {
            var timer = Stopwatch.StartNew();
            try
            {
                // integrity_check returns the single row "ok" on success and otherwise rows
                // describing problems; ExecuteScalar reads the first of them, so any problem
                // leaves valid false.
                var result = db.ExecuteScalar<string>(@"pragma integrity_check;");
                valid = result == "ok";
            }
            finally
            {
                // The stopwatch is stopped even if the query throws, but the timing is logged only
                // when the query returns.
                timer.Stop();
            }
            Log.AppVersionDatabaseValidationTime(_logger, filePath, timer.ElapsedMilliseconds);
        }

        return valid;
    }

    /// <summary>
    /// Replaces BasePath/template.db with the versioned template, for example template_9_35.db for
    /// version 9.35, if one was prepared.
    /// </summary>
    private void RolloverTemplateDb(Version version)
    {
        var templateDbPath = Path.Join(_userProfilesConfiguration.BasePath, "template_" + $"{version.ToString().Replace('.', '_')}.db");
        var targetDbPath = Path.Join(_userProfilesConfiguration.BasePath, "template.db");

        if (!File.Exists(templateDbPath))
        {
            // The profile exists only so the missing-file message can name the template; it has no
            // connection string.
            var templateUserProfile = new TemplateUserProfile(_userProfilesConfiguration.BasePath, null);
            Log.AppVersionDatabaseNotFound(_logger, templateUserProfile, version);
            return;
        }
        
        File.Move(templateDbPath, targetDbPath, overwrite: true);
    }

    /// <summary>
    /// Outside development, returns false only when an initialized database has a version below the
    /// static minimum.
    /// </summary>
    public bool HasMinimalAllowedDbVersion()
    {
        Log.CheckingAppDbVersion(_logger);
        
        if (_environment.IsDevelopment())
        {
            Log.SkipDbVersionVerificationForDevEnvironment(_logger);
            return true;
        }

        // An uninitialized database has no version worth comparing yet, so the update is allowed.
        if (!_applicationDatabase.IsInitialized)
        {
            Log.DbNotInitialized(_logger);
            return true;
        }
        
        Log.VerifyingDbVersion(_logger, _applicationDatabase.Version, MinAllowedAppDbVersion);
        
        // With the default minimum, version 9.33 fails here while 9.34 or 9.34.1 passes, since
        // Version compares components in order.
        if (_applicationDatabase.Version < MinAllowedAppDbVersion)
        {
            Log.TooOldDbVersion(_logger, _applicationDatabase.Version, MinAllowedAppDbVersion);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true when a migration should run. Outside development and for an existing database
    /// below the target version, that means at least one profile lacks its versioned file, which
    /// PrepareUsersDatabases would create.
    /// </summary>
    public bool RequiresMigration(Version version)
    {
        using (ActivityScope.Start("migration-necessity-check"))
        {
            Log.VerifyMigrationState(_logger, version, _applicationDatabase.Version);
            
            // Development always migrates, matching the development bypass in
            // PrepareUsersDatabases and RolloverUsersDatabases.
            if (_environment.IsDevelopment())
                return true;

            // A database still at NewEmptyApplicationDbVersion is always migrated, whatever
            // version is requested.
            if (_applicationDatabase.Version == ApplicationDatabase.NewEmptyApplicationDbVersion)
            {
                Log.ForcingMigrationForNewApplication(_logger);
                return true;
            }
            
            if (_applicationDatabase.Version >= version)
            {
                Log.AlreadyUpdated(_logger, _applicationDatabase.Version);
                return false;
            }

            var result = false;
            try
            {
                var profiles = _userProfiles.GetAll();
                foreach (var profile in profiles)
                {
                    Log.VerifyUserMigrationState(_logger, profile);

                    // A profile whose connection string has no data source ends the whole check
                    // with false, without looking at later profiles.
                    var match = DataSourceRegex.Match(profile.ConnectionString);
                    if (!match.Success)
                    {
                        Log.DataSourceNotFound(_logger, profile);
                        return false;
                    }
                    
                    var userDatabaseFilePath = match.Groups[1].Value.Trim('"');
                    var appVersionDbPath = GetDatabaseFilePathForVersion(userDatabaseFilePath, version);

                    // One missing versioned file is enough to require migration, so the loop stops
                    // at the first one.
                    if (!File.Exists(appVersionDbPath))
                    {
                        Log.AppVersionDatabaseNotFound(_logger, profile, version);
                        result = true;
                        break;
                    }
                }
                // False when every profile already has its versioned file, meaning preparation is
                // finished and only rollover remains; an empty profile list also gives false.
                return result;
            }
            catch (Exception exception)
            {
                // A failure while checking is reported as "no migration needed" rather than
                // rethrown.
                Log.MigrationStateVerificationFailed(_logger, exception);
                return false;
            }
        }
    }

    /// <summary>
    /// A new DbMigrator is created per call, so no migrator state is shared between databases.
    /// </summary>
    private void PerformDBSchemaMigration(string connectionString)
    {
        var migrator = new DbMigrator(connectionString, _logger);
        migrator.PerformSchemaMigration();
    }

    /// <summary>
    /// Returns null when the profile's connection string has no data source.
    /// </summary>
    private static string GetAppVersionDbPath(UserProfile profile, Version version)
    {
        var match = DataSourceRegex.Match(profile.ConnectionString);
        if (!match.Success)
        {
            return null;
        }
                    
        var dbFilePath = match.Groups[1].Value.Trim('"');
        return GetDatabaseFilePathForVersion(dbFilePath, version);
    }

    /// <summary>
    /// Copies the profile's database into a migrations folder beside it and returns the copy's
    /// path, or null when the connection string has no data source.
    /// </summary>
    private static string InitializeTempDb(UserProfile profile)
    {
        var match = DataSourceRegex.Match(profile.ConnectionString);
        if (!match.Success)
        {
            return null;
        }
                    
        var dbFilePath = match.Groups[1].Value.Trim('"');
        var dbFolderPath = Path.GetDirectoryName(dbFilePath);

        var tempMigrationsFolderPath = Path.Join(dbFolderPath, "migrations");
        if (!Directory.Exists(tempMigrationsFolderPath))
        {
            Directory.CreateDirectory(tempMigrationsFolderPath);
        }

        // The GUID makes each temporary copy unique, so concurrent or leftover copies never
        // collide.
        var tempDbPath = Path.Join(tempMigrationsFolderPath, $"local_{Guid.NewGuid():N}.db");

        // Overwrites any existing file at that path; an exception here leaves PrepareUserDatabase
        // with no temporary file to delete.
        File.Copy(dbFilePath, tempDbPath, overwrite: true);
        return tempDbPath;
    }
    
    /// <summary>
    /// Only the folder of the source path is used, so every database in one folder maps to the same
    /// name. Example: /data/u1/any.db with version 9.35 gives /data/u1/local_9_35.db.
    /// </summary>
    private static string GetDatabaseFilePathForVersion(string sourceDbFilePath, Version version)
    {
        var folderPath = Path.GetDirectoryName(sourceDbFilePath);
        return Path.Join(folderPath, "local" + $"_{version.ToString().Replace('.', '_')}.db");
    }
}
