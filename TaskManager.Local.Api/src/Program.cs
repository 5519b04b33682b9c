/*
 * Starts the local API process and runs it until shutdown. It first sets up process-wide state:
 * Dapper type handlers, the W3C activity id format, the application descriptor, the metrics
 * version label and the entity id generator. It then configures the web host: configuration
 * sources, Serilog, the Autofac container, hosted services, authentication, CORS, MVC, SignalR and
 * API versioning, followed by the middleware pipeline and hub routes. Before the host runs, inside
 * a root activity, it takes a single-instance lock, migrates the profiles database and prepares or
 * rolls over the users' databases, returning early with its own exit code when one of these checks
 * fails. The --rebuildAndQuit argument ends the process after database preparation, and
 * --rebuildViews rebuilds every profile's views before the host starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HttpLogging;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Versioning;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Prometheus;
using Prometheus.HttpMetrics;
using Serilog;
using Serilog.Enrichers.Sensitive;
using Serilog.Events;
using Serilog.Formatting.Elasticsearch;
using Serilog.Sinks.Http.BatchFormatters;
using TaskManager.Application;
using TaskManager.Client.Api;
using TaskManager.Client.Api.Collaborators;
using TaskManager.Client.Api.Common.ApplicationData;
using TaskManager.Client.Api.Infrastructure;
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Common.ReadModel;
using TaskManager.Extensions.ApiVersioning;
using TaskManager.Extensions.Diagnostics;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Extensions.Http;
using TaskManager.Extensions.Logging.Serilog.Enrichers;
using TaskManager.Extensions.Mvc;
using TaskManager.Extensions.Mvc.Logging;
using TaskManager.Identity;
using TaskManager.Infrastructure.Accounts;
using TaskManager.Infrastructure.ApiKeys;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Avatars;
using TaskManager.Infrastructure.Cycles;
using TaskManager.Infrastructure.Dapper;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Events;
using TaskManager.Infrastructure.FilesStorage;
using TaskManager.Infrastructure.Fulltext;
using TaskManager.Infrastructure.Http.Batching;
using TaskManager.Infrastructure.Issues;
using TaskManager.Infrastructure.Issues.Lifecycle;
using TaskManager.Infrastructure.Logging;
using TaskManager.Infrastructure.Logging.Serilog;
using TaskManager.Infrastructure.Mvc;
using TaskManager.Infrastructure.Mvc.ErrorHandling;
using TaskManager.Infrastructure.Mvc.Model;
using TaskManager.Infrastructure.Mvc.ProfilesIntegrity;
using TaskManager.Infrastructure.Performance;
using TaskManager.Infrastructure.PushNotifications.AttachmentsUploadQueue;
using TaskManager.Infrastructure.PushNotifications.ApplicationErrorsNotifications;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications;
using TaskManager.Infrastructure.PushNotifications.CollaboratorConvertedNotifications;
using TaskManager.Infrastructure.PushNotifications.ExternalAuthNotifications;
using TaskManager.Infrastructure.PushNotifications.StateChangedNotifications;
using TaskManager.Infrastructure.PushNotifications.UserProfileNotifications;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Serialization.Converters;
using TaskManager.Infrastructure.Statistics;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Infrastructure.Synchronization.DisabledNotifications;
using TaskManager.Infrastructure.Synchronization.Effects.Checklists;
using TaskManager.Infrastructure.Synchronization.Views;
using TaskManager.Infrastructure.Users;
using TaskManager.Infrastructure.UsersInvitations;
using TaskManager.Infrastructure.UsersRemoval;
using TaskManager.Local.Api;
using TaskManager.Local.Api.DomainArchiving;
using TaskManager.Local.Api.Infrastructure;
using TaskManager.Local.Api.Infrastructure.ApplicationUpdates;
using TaskManager.Local.Api.Infrastructure.Attachments;
using TaskManager.Local.Api.Infrastructure.DI;
using TaskManager.Local.Api.Infrastructure.Exceptions;
using TaskManager.Local.Api.Infrastructure.IssueSummaries;
using TaskManager.Local.Api.Infrastructure.Serilog;
using TaskManager.Local.Api.Infrastructure.Synchronization;
using TaskManager.Local.Api.Infrastructure.Synchronization.DisabledSynchronization;
using TaskManager.Local.Api.Infrastructure.Users;
using TaskManager.Local.Api.Logging.Services;
using TaskManager.Local.Api.Maintenance;
using TaskManager.Local.Api.Statistics;
using TaskManager.ProfilesDB;
using TaskManager.LogsCollector.Transport;
using TaskManager.Messaging.DependencyInjection;
using TaskManager.ReadModel;

internal class Program
{
    private static int Main(string[] args)
    {
        // StartsWith also matches prefixed forms, so "--rebuildAndQuitNow" or "--rebuildAndQuit=1"
        // count as well. Both flags are read before the builder exists because the logging lambda
        // and the startup steps further down both depend on them.
        var rebuildViewsAndQuitRequested = args.Any(x => x.StartsWith("--rebuildAndQuit"));
        var rebuildViewsRequested = args.Any(x => x.StartsWith("--rebuildViews"));
        
        // Runs before any logger exists, so the arguments reach the console even if configuration
        // or logger setup throws later.
        PrintAllArgsToConsole(args);

        // Must come before any Dapper query runs, because Dapper can map the domain's types only
        // after their handlers are registered.
        DapperExtensions.RegisterKnownTypesHandlers(TaskmanAssemblies.Domain);

        Activity.DefaultIdFormat = ActivityIdFormat.W3C;

        // Every later use of ApplicationDescriptor.Instance depends on this call: the activity
        // scope, the metrics version label, the log enricher and the X-APP-VERSION filter.
        ApplicationDescriptor.InitializeFromAssembly(
            typeof(Program).Assembly,
            PingApplications.LocalApi);
        ActivityScope.SetApplicationDescriptor(ApplicationDescriptor.Instance);
        
        // Every metric in the default Prometheus registry gets a static "version" label, so
        // metrics from different builds can be told apart.
        Metrics.DefaultRegistry.SetStaticLabels(
            new Dictionary<string, string>
            {
                { "version", ApplicationDescriptor.Instance.Version }
            });

        var builder = WebApplication.CreateBuilder(args);

        // Sources added later override earlier ones. With the "taskman:" prefix stripped, a
        // variable named taskman:parent:pid sets parent:pid, and the custom JSON file and the
        // command line added below can override it.
        builder.Configuration.AddEnvironmentVariables("taskman:");

        if (builder.Environment.IsDevelopment())
        {
            builder.Configuration.AddJsonFile(
                "appsettings.custom.json",
                optional: true,
                reloadOnChange: false);
        }

        builder.Configuration.AddCommandLine(args);

        // GetValue<int> returns 0 when the key is absent. The generator is installed globally
        // before the host is built, so every entity id created afterwards comes from it.
        var identifierGeneratorId = builder.Configuration.GetValue<int>("application:identifier_generator_id");

        var identifierGenerator = new FlakeIdentifierGenerator(identifierGeneratorId);
        EntityIdentifiers.SetGenerator(identifierGenerator);

        // The lambda runs when the host is built, not here. It throws AppDataDirectoryNotSet when
        // the directory name is empty or whitespace. Because writeToProviders is false, Serilog
        // does not forward events to other registered logging providers.
        builder.Host.UseSerilog((hostingContext, loggerConfiguration) =>
        {
            var workspace = hostingContext.Configuration.GetValue("profiles:workspace", "local");
            var appDataDir = hostingContext.Configuration.GetValue<string>("application:app_data_directory_name");
            if (string.IsNullOrWhiteSpace(appDataDir))
            {
                throw new AppDataDirectoryNotSet();
            }
            
            // SpecialFolderOption.Create makes the folder exist. With a directory name "App" and
            // the default workspace "local", logs go to <ApplicationData>/App/local/logs.
            var appData = Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolderOption.Create);
            var basePath = Path.Combine(appData, appDataDir);
            
            Console.WriteLine($"Base application path set to: {basePath}");
            
            var logPath = Path.Combine(
                basePath,
                workspace,
                "logs");
            
            // Set before ReadFrom.Configuration on the next step, so sinks configured there can
            // refer to the LOGSROOT variable.
            Environment.SetEnvironmentVariable("LOGSROOT", logPath);

            loggerConfiguration
                .ReadFrom.Configuration(hostingContext.Configuration);

            // Outside development, Error and Fatal events are also sent over HTTP. They are
            // buffered in files capped at 256 KiB each, at most 14 buffer files are kept, and each
            // post carries up to 1000 events in a batch of at most 256 KiB.
            if (!hostingContext.HostingEnvironment.IsDevelopment())
            {
                loggerConfiguration
                    .WriteTo
                    .DurableHttpUsingFileSizeRolledBuffers(
                        requestUri: HttpLogsSinkConfiguration.GetAddressByEnvironment(hostingContext.HostingEnvironment),
                        bufferBaseFileName: Path.Combine(logPath, "http-buffer", "buffer"),
                        bufferFileSizeLimitBytes: 1024 * 256,
                        retainedBufferFileCountLimit: 14,
                        batchPostingLimit: 1000,
                        textFormatter: new ElasticsearchJsonFormatter(renderMessage: true),
                        batchFormatter: new ArrayBatchFormatter(1024 * 256),
                        restrictedToMinimumLevel: LogEventLevel.Error,
                        httpClient: new AuthorizedLogstashHttpClient());
            }

            // Email addresses are masked in every event, whatever property or template they appear
            // in, because the masking mode is global.
            loggerConfiguration
                .Enrich.With(new ApplicationVersionEnricher(ApplicationDescriptor.Instance))
                .Enrich.WithSensitiveDataMasking(options =>
                {
                    options.Mode = MaskingMode.Globally;
                    options.MaskingOperators = new List<IMaskingOperator> { new EmailAddressMaskingOperator() };
                })
                .EnrichWithActivity()
                .Enrich.FromLogContext();

            // A console sink is added only in rebuild-and-quit mode, which returns before app.Run,
            // so its progress and errors still show on the console.
            if (rebuildViewsAndQuitRequested)
            {
                loggerConfiguration.WriteTo.Console();
            }
        }, preserveStaticLogger: false, writeToProviders: false);

        // Autofac replaces the default container. The registrations below select types by name
        // suffix, so renaming a class can add it to the container or drop it.
        builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());

        builder.Host.ConfigureContainer<ContainerBuilder>(containerBuilder =>
        {
            // Public Infrastructure types named *Repository, except view repositories, are created
            // anew for each resolution, both as themselves and as their interfaces.
            containerBuilder
                .RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
                .PublicOnly()
                .Where(x =>
                    x.Name.EndsWith("Repository")
                    && !typeof(IViewRepository).IsAssignableFrom(x))
                .AsSelf()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            containerBuilder
                .RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure)
                .PublicOnly()
                .Where(x => x.Name.EndsWith("Factory"))
                .AsSelf()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            // Domain factories and services are registered only by their interfaces and shared
            // within a lifetime scope, unlike the per-dependency Infrastructure registrations
            // above.
            containerBuilder
                .RegisterAssemblyTypes(TaskmanAssemblies.Domain)
                .PublicOnly()
                .Where(x => x.Name.EndsWith("Factory"))
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            containerBuilder
                .RegisterAssemblyTypes(TaskmanAssemblies.Domain)
                .PublicOnly()
                .Where(x => x.Name.EndsWith("Service"))
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            // Loads every Autofac module declared in this assembly, so registrations not shown
            // here live in those modules.
            containerBuilder
                .RegisterAssemblyModules(typeof(Program).Assembly);
        });

        builder.Services.AddAutofac();

        // Request bodies and response headers are logged, but request headers are not. The
        // middleware itself is added only outside production further down.
        builder.Services
            .AddHttpLogging(logging =>
            {
                logging.LoggingFields = HttpLoggingFields.RequestPath
                                        | HttpLoggingFields.RequestProtocol
                                        | HttpLoggingFields.RequestMethod
                                        | HttpLoggingFields.RequestScheme
                                        | HttpLoggingFields.ResponseStatusCode
                                        | HttpLoggingFields.ResponseHeaders
                                        | HttpLoggingFields.RequestBody
                                        | HttpLoggingFields.Duration;
            });

        // A missing parent:pid reads as 0, so termination monitoring runs only when a positive
        // parent process id is configured.
        var parentPid = builder.Configuration.GetValue("parent:pid", 0);
        if (parentPid > 0)
        {
            builder.Services.AddHostedService<ApplicationTerminationMonitoringService>();
        }

        // The host starts hosted services in the order they are registered and stops them in
        // reverse order.
        builder.Services.AddHostedService<RemoteEventsStreamServerMonitorHostedService>();
        builder.Services.AddHostedService<FetchRemoteChangesHostedService>();
        builder.Services.AddHostedService<StateSynchronizationHostedService>();
        builder.Services.AddHostedService<CycleRepetitionService>();
        builder.Services.AddHostedService<DelayedIssuesMonitorService>();
        builder.Services.AddHostedService<UserProfilesRemoteEventsStreamMonitorService>();
        builder.Services.AddHostedService<IssuesLifecycleMonitorService>();
        builder.Services.AddHostedService<FulltextIndexingService>();
        builder.Services.AddHostedService<UserProfileNotificationsService>();
        builder.Services.AddHostedService<IssuesRemindersActivationHostedService>();
        builder.Services.AddHostedService<RetryNotAcknowledgedNotificationsHostedService>();
        builder.Services.AddHostedService<BalloonNotificationsService>();
        builder.Services.AddHostedService<AttachmentsBackgroundUploadService>();
        builder.Services.AddHostedService<UploadAvatarsHostedService>();
        builder.Services.AddHostedService<CollaboratorConvertedPushNotificationsService>();
        builder.Services.AddHostedService<ApplicationErrorsPushNotificationsService>();
        builder.Services.AddHostedService<RetryNotAcknowledgedCollaboratorConvertedNotificationsHostedService>();
        builder.Services.AddHostedService<DispatchCurrentUsersPendingEventsHostedService>();
        builder.Services.AddHostedService<DispatchCurrentUsersInvitationsHostedService>();
        builder.Services.AddHostedService<LogsShipperHostedService>();
        builder.Services.AddHostedService<PrometheusPingMetricsReporterHostedService>();
        builder.Services.AddHostedService<StatisticsReportingHostedService>();
        builder.Services.AddHostedService<DisabledSynchronizationReportingHostedService>();
        builder.Services.AddHostedService<RemoteRequestsHostedService>();
        builder.Services.AddHostedService<IssueSummariesService>();
        builder.Services.AddHostedService<ArchivedEventsRemovalHostedService>();
        builder.Services.AddHostedService<AttachmentsBackgroundDuplicationService>();

        // Singletons resolved directly from the root provider during the startup steps below,
        // before app.Run.
        builder.Services.AddSingleton<IUserProfilesService, UserProfilesService>();
        builder.Services.AddSingleton<IClearUserProfilesIndexWritersLock, UserProfilesIndexWritersLocksCleaner>();

        builder.Services.AddInMemoryMessaging();

        // "UserProfile" is the default scheme. The three named schemes share one handler, and the
        // SignalR policy scheme forwards every request to "UserProfile".
        builder.Services
            .AddAuthentication("UserProfile")
            .AddCookie()
            .AddScheme<AuthenticationSchemeOptions, UserProfileAuthenticationHandler>("UserProfile",
                _ => { })
            .AddScheme<AuthenticationSchemeOptions, UserProfileAuthenticationHandler>("Bearer",
                _ => { })
            .AddScheme<AuthenticationSchemeOptions, UserProfileAuthenticationHandler>("ping:auth:api-key",
                _ => { })
            .AddPolicyScheme("SignalR.Authentication", "",
                opts =>
                {
                    opts.ForwardDefaultSelector = _ => "UserProfile";
                });

        builder.Services
            .AddAuthorization(options =>
            {
                // The default policy accepts a user authenticated by any of the three handler
                // schemes. MapControllers applies it to every controller through
                // RequireAuthorization below.
                options.DefaultPolicy = new AuthorizationPolicyBuilder()
                    .AddAuthenticationSchemes("UserProfile", "Bearer", "ping:auth:api-key")
                    .RequireAuthenticatedUser()
                    .Build();
            });

        builder.Services
            .AddCors(options =>
            {
                options.AddPolicy(options.DefaultPolicyName, policyBuilder =>
                {
                    // Every request acts as the current profile, so only pages of this machine
                    // (localhost, loopback addresses, file://) may read the answers.
                    policyBuilder
                        .AllowAnyMethod()
                        .AllowAnyHeader()
                        .AllowCredentials()
                        .SetIsOriginAllowed(origin => Uri.TryCreate(origin, UriKind.Absolute, out var uri) && uri.IsLoopback);
                });
            });

        builder.Services.AddMvc(options =>
            {
                // Every response gets an X-APP-VERSION header carrying the application version.
                // Controllers in the assembly of UserSpecificController are added as an
                // application part so MVC discovers them.
                options.Conventions.Add(new ComplexTypeConvention());
                options.Filters.Add<SkipModificationsByImpersonatedUserAttribute>();
                options.Filters.Add(
                    new AssemblyVersionHeaderFilter(
                        "X-APP-VERSION",
                        ApplicationDescriptor.Instance.Version));
            })
            .AddApplicationPart(typeof(UserSpecificController).Assembly)
            .AddNewtonsoftJson(options =>
            {
                // JSON uses camelCase names, ISO dates and UTC times, plus id converters from the
                // registry passed to the contract resolver.
                var jsonConverterRegistry = new IdJsonConvertersRegistry();
                var contractResolver = new CamelCasePropertyNamesWithResolversRegistryContractResolver(jsonConverterRegistry);

                options.SerializerSettings.ContractResolver = contractResolver;
                options.SerializerSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                options.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                options.SerializerSettings.Converters.Add(new NotSpecifiedTimezoneConverter());
                options.SerializerSettings.Converters.Add(new ReactionTypeConverter());
                options.SerializerSettings.Converters.Add(new UserAliasConverter());
            });

        builder.Services
            .AddSignalR()
            .AddNewtonsoftJsonProtocol(options =>
            {
                // Hub payloads are indented only in development; elsewhere they are written
                // compact.
                options.PayloadSerializerSettings.Formatting =
                    builder.Environment.IsDevelopment() ? Formatting.Indented : Formatting.None;
            });

        builder.Services.AddHttpContextAccessor();

        builder.Services.AddApiVersioning(o =>
            {
                // The API version can come from a media type parameter or the query string. A
                // request without one gets the default version, and the convention is given
                // versions 14.0, 13.0 and 13.1 for unversioned routes.
                o.ApiVersionReader = ApiVersionReader.Combine(
                    new MediaTypeApiVersionReader(),
                    new QueryStringApiVersionReader());
                o.AssumeDefaultVersionWhenUnspecified = true;
                o.UseApiBehavior = false;

                o.Conventions.Add(new UnspecifiedVersionMatchesAllConvention(
                    new Version(14, 0),
                    new Version(13, 0),
                    new Version(13, 1)
                ));

                o.ErrorResponses = new UnsupportedApiVersionResponseProvider();
            });

        // Registers the typed HTTP clients used by the hosted services and controllers.
        builder.Services.AddRemoteEventStreamsHttpClient();
        builder.Services.AddFilesStorageClient();
        builder.Services.AddFilesStorageLogsClient();
        builder.Services.AddAuthHttpClient();
        builder.Services.AddUsersRemovalHttpClient();
        builder.Services.AddPublicUsersCatalogHttpClient();
        builder.Services.AddUserInvitationsHttpClient();
        builder.Services.AddAccountsHttpClient();
        builder.Services.AddRemoteStatisticsHttpClient();
        builder.Services.AddDisabledSynchronizationRemoteReporterHttpClient();
        builder.Services.AddApiKeysRepositoryHttpClient();
        builder.Services.AddRemoteRequestsHttpClient();
        builder.Services.AddTranscriptionsHttpClient();
        builder.Services.AddChatGptIssueParametersRecognitionHttpClient();
        builder.Services.AddAiIssueAssistanceHttpClient();

        // Hosted services get 15 seconds to stop before shutdown goes on without them.
        builder.WebHost.UseShutdownTimeout(TimeSpan.FromSeconds(15));

        var app = builder.Build();
        // Added first, so it wraps every middleware registered after it.
        app.UseUnhandledExceptionObserver();

        if (app.Environment.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }

        app.PreventCachingGoneResponse();
        
        // Placed ahead of the batch endpoint, so requests to /batch also pass through the CORS
        // policy.
        app.UseCors();
        
        app.UseHttpBatchRequestProcessing("/batch");

        if (!app.Environment.IsProduction())
        {
            app.UseHttpLogging();
        }

        // The request scope, correlation logging and error handling come before routing, so
        // failures in routing, authentication and endpoints all reach the error middleware.
        app.UseHttpRequestScope();
        app.UseCorrelationScopeLogging();
        app.UseMiddleware<ErrorHandlingMiddleware>();
        
        app.UseRouting();

        // Authentication runs after routing and before authorization. The profile scope and its
        // logging come after both, so they run once the user is known.
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseUserProfileScope();
        app.UseMiddleware<UserProfileScopeLoggingMiddleware>();

        // The migration guard skips /logs and /accounts/logout.
        app.UseUserMigrationGuardExtensions(opts => 
            {
                opts
                    .IgnorePath("/logs")
                    .IgnorePath("/accounts/logout");
            });

        // Stores the caller's user id in the route values under "ping:userId". It must run before
        // UseHttpMetrics, which reads that key into the "userId" label.
        app.Use(next => context =>
        {
            var userId = context.Request.GetUserId();
            context.GetRouteData().Values.Add("ping:userId", userId);
            return next(context);
        });

        app.UseHttpMetrics(opts =>
        {
            // The in-progress requests gauge is turned off; only the other HTTP metrics are
            // recorded.
            opts.InProgress.Enabled = false;
            opts.AddRouteParameter(new HttpRouteParameterMapping("ping:userId", "userId"));
        });
        
        app
            .MapControllers()
            .RequireAuthorization();
        
        // Each SignalR hub gets its own path under /notifications.
        app
            .MapHub<StateChangedNotificationsHub>("/notifications/state");
        app
            .MapHub<UserProfileNotificationsHub>("/notifications/userProfiles");
        app
            .MapHub<BalloonNotificationsHub>("/notifications/balloon");
        app
            .MapHub<ChecklistItemsNotificationsHub>("/notifications/issues/checklists/items");
        app
            .MapHub<SynchronizationNotificationsHub>("/notifications/synchronization");
        app
            .MapHub<CollaboratorConvertedNotificationsHub>("/notifications/collaborators");
        app
            .MapHub<ApplicationErrorsNotificationsHub>("/notifications/application/errors");
        app
            .MapHub<ExternalAuthNotificationsHub>("/notifications/auth/external");
        app
            .MapHub<AttachmentsUploadQueueNotificationsHub>("/notifications/attachments-upload-queue");
        

        // Every startup step runs inside the "root" activity, and each early return leaves Main
        // before app.Run, so no hosted service starts.
        using (ActivityScope.Start("root"))
        {
            var singleInstanceLock = app.Services.GetService<SingleInstanceLock>();
            var lockResponse = singleInstanceLock.RequestLock();
            
            // Returns -2 when another instance holds the lock and -3 when the parent process has
            // exited.
            if (!lockResponse.IsSuccessfullyAcquired)
            {
                switch (lockResponse.FailReason)
                {
                    case SingleInstanceLock.Lock.Reason.FileLocked:
                        Console.Error.WriteLine("Another instance is already running");
                        return -2;
                    case SingleInstanceLock.Lock.Reason.ParentProcessExited:
                        Console.Error.WriteLine("Parent process has exited");
                        return -3;
                }
            }
            
            var hostLifetime = app.Services.GetService<IHostApplicationLifetime>();
            // Registered only after the lock is acquired, so the lock is released exactly when the
            // host stops.
            hostLifetime.ApplicationStopped.Register(() =>
            {
                singleInstanceLock.ReleaseLock();
            });

            // The assembly version decides below whether the users' databases need migration and
            // what they are prepared and rolled over to.
            var appVersion = typeof(Program).Assembly.GetName().Version;

            var userProfilesConfigurer = app.Services.GetService<IConfigureUserProfilesStore>();
            var loggingFactory = app.Services.GetService<ILoggerFactory>();
            // The profiles database schema is migrated before any profile is read by the steps
            // that follow.
            var migration = new ProfilesDbMigrator(userProfilesConfigurer.ConnectionString, loggingFactory.CreateLogger("Migrations.ProfilesDB"));
            migration.PerformSchemaMigration();

            var fulltextIndexingUserWritersLockCleaner = app.Services.GetService<IClearUserProfilesIndexWritersLock>();
            // Runs before app.Run starts the hosted services, so indexing begins with these locks
            // cleared.
            fulltextIndexingUserWritersLockCleaner.ClearLocks();

            var appSchemaUpdater = app.Services.GetService<ApplicationDatabaseUpdater>();
            // Rebuild-and-quit mode prepares the databases whether or not migration is required.
            // It returns -4 when the database version is below the allowed minimum, -1 when
            // preparation fails and 0 on success, and it skips rollover and the host.
            if (rebuildViewsAndQuitRequested)
            {
                if (!appSchemaUpdater.HasMinimalAllowedDbVersion())
                {
                    return -4;
                }

                if (!appSchemaUpdater.PrepareUsersDatabases(appVersion))
                {
                    Console.Error.WriteLine("Application schema updated failed");
                    return -1;
                }

                return 0;
            }

            // Normal start prepares the databases only when the current version requires
            // migration. It returns 11 when the database version is too old and 2 when preparation
            // fails.
            if (appSchemaUpdater!.RequiresMigration(appVersion))
            {
                if (!appSchemaUpdater.HasMinimalAllowedDbVersion())
                {
                    return 11;
                }

                if (!appSchemaUpdater.PrepareUsersDatabases(appVersion))
                {
                    Console.Error.WriteLine("Application schema updated failed");
                    return 2;
                }
            }

            // Rollover runs on every normal start, migrated or not, and a failure stops startup
            // with -1.
            var rolloverSucceeded = appSchemaUpdater.RolloverUsersDatabases(appVersion);
            if (!rolloverSucceeded)
            {
                Console.Error.WriteLine("Cannot rollover users db");
                return -1;
            }

            // Runs after the databases are ready, so recreated profiles use the current schema.
            TryRecreateUninitializedProfiles(app);

            if (rebuildViewsRequested)
            {
                RebuildUserProfilesViews(app.Services);
            }
        }
        
        var exitCode = 0;
        // Resolved before Run so the stop callback can log without resolving services during
        // shutdown.
        var mainLogger = app.Services.GetService<ILoggerFactory>().CreateLogger("Main");
        
        // The callback copies Environment.ExitCode when the host stops, so code that sets it
        // during shutdown decides the value Main returns. The registration is disposed in the
        // finally block.
        var applicationStoppedRegistration = app.Services.GetService<IHostApplicationLifetime>()
            .ApplicationStopped
            .Register(() =>
            {
                mainLogger.LogDebug("Application stopped, environment exit code: {ExitCode}",
                    Environment.ExitCode);
                exitCode = Environment.ExitCode;
            });

        try
        {
            // Blocks until the host shuts down; exitCode stays 0 unless the stop callback ran.
            app.Run();
            return exitCode;
        }
        finally
        {
            applicationStoppedRegistration.Dispose();
        }
    }

    private static void PrintAllArgsToConsole(string[] args)
    {
        Console.WriteLine("--- Args ---");
        // A null or empty argument list prints a single "EMPTY" line.
        if (args is null || args.Length == 0)
        {
            Console.WriteLine("\tEMPTY");
            return;
        }
            
        foreach (var arg in args)
        {
            Console.WriteLine($"\t{arg}");
        }
    }

    /// <summary>
    /// Rebuilds each profile's materialized views on a copy of its database, so the original
    /// local.db is replaced only after a rebuild finishes. An exception stops the loop and leaves
    /// Main before the host starts.
    /// </summary>
    private static void RebuildUserProfilesViews(IServiceProvider services)
    {
        var userProfiles = (IUserProfilesService) services.GetRequiredService(typeof(IUserProfilesService));
        var rootScope = (ILifetimeScope)services.GetRequiredService(typeof(ILifetimeScope));
        foreach (var profile in userProfiles.GetAll())
        {
            // A random name keeps copies from colliding, and overwrite: true replaces any file
            // that already has that name.
            var copyPath = Path.Join(profile.BasePath, $"{Guid.NewGuid():n}.tmp");
            var originalDbPath = Path.Join(profile.BasePath, "local.db");
            File.Copy(originalDbPath, copyPath, overwrite: true); // make copy of db file to edit it
            var connectionString = "Data Source=" + copyPath;
            
            // Registrations in this child scope apply to it alone.
            // OverwriteUserDatabaseConnectionString points the user database at the copy, so the
            // rebuilder writes to the copy and not to local.db.
            using (var scope = rootScope.BeginLifetimeScope("application-schema-updater", scopeBuilder =>
                       {
                           scopeBuilder.SetupUserScopeServices(profile);
                           scopeBuilder.SetupBackgroundServiceServices();
                               
                           scopeBuilder
                               .RegisterType<MaterializedViewsRebuilder>()
                               .As<MaterializedViewsRebuilder>()
                               .InstancePerLifetimeScope();

                           scopeBuilder
                               .RegisterType<UseOnlyInMemoryOptions>()
                               .AsImplementedInterfaces()
                               .InstancePerLifetimeScope();
                       })
                       .OverwriteUserDatabaseConnectionString(connectionString))
            {
                // The using block ends before File.Move, so everything resolved in the scope is
                // disposed before the copy replaces the original.
                var viewsRebuilder = scope.Resolve<MaterializedViewsRebuilder>();
                viewsRebuilder.Rebuild();
            }

            // Replaces local.db with the rebuilt copy.
            File.Move(copyPath, originalDbPath, overwrite: true);
        }
    }

    /// <summary>
    /// Recreates profiles whose accounts were left uninitialized, reusing their stored names and
    /// tokens. A missing profiles service makes this a no-op.
    /// </summary>
    private static void TryRecreateUninitializedProfiles(WebApplication app)
    {
        var userProfiles = (IUserProfilesService) app.Services.GetService(typeof(IUserProfilesService));
        if (userProfiles == null) return;

        var loggerFactory = (ILoggerFactory) app.Services.GetService(typeof(ILoggerFactory));
        var logger = loggerFactory.CreateLogger("Main");
        
        var affectedProfiles = userProfiles.GetUninitializedAccounts();
        foreach (var profile in affectedProfiles)
        {
            try
            {
                // Checked again for each profile, so only profiles still reporting not initialized
                // are recreated.
                if (!profile.IsInitialized)
                {
                    logger.LogWarning("Recreating not initialized profile {UserId}", profile.UserId);
                    userProfiles.Create(
                        profile.UserId,
                        profile.DisplayName,
                        profile.AccessToken,
                        profile.RefreshToken,
                        profile.TokenType,
                        profile.ExpiresAt);
                }
            }
            catch (Exception e)
            {
                // Errors are logged per profile and swallowed, so one failing profile neither
                // skips the rest nor stops startup.
                logger.LogError(e, "Error recreating profile {UserId}", profile.UserId);
            }
        }
    }
}
