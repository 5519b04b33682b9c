/*
 * Wires up the SQL Server-backed bus. The caller's setup action fills an options object, which is
 * then validated. The handlers map, a connection factory, the SQL queue and PersistableMessagesBus
 * are then registered, with PersistableMessagesBus exposed as IMessageBus,
 * IDispatchPendingMessages and IPublishMessage. The polling hosted service is registered only when
 * AddMessagesProcessing was called. All configuration must happen inside setupAction, because the
 * options are read as soon as it returns.
 */
namespace TaskManager.Messaging.DependencyInjection;

using Abstractions.Bus;
using Microsoft.Extensions.DependencyInjection;
using SqlServer;

public static class PersistableMessagingServiceCollectionExtensions
{
    public static IServiceCollection AddPersistableMessaging(
        this IServiceCollection services,
        Action<PersistableMessagingOptions> setupAction)
    {
        ArgumentNullException.ThrowIfNull(setupAction);

        var options = new PersistableMessagingOptions(services);
        
        setupAction(options);
        
        PersistableMessagingOptionsValidator.Validate(options);

        // Without processing, an empty map is still registered so PersistableMessagesBus can be
        // constructed; a dispatch would then find no handler for any message.
        var handlersMap = options.HandlersMap ?? new MessageHandlersMap();

        services.AddSingleton(handlersMap);
        
        // The null-forgiving operator depends on Validate having rejected an empty string. The
        // factory is created lazily on first resolution, from the captured options.
        services.AddSingleton<ISqlConnectionFactory>(_ => new SqlConnectionFactory(options.SqlServerConnectionString!));

        services.AddSingleton<InMemoryMessageBus>();
        
        services.AddSingleton<IMessagesQueue, SqlServerMessagesQueue>();
        
        services.AddSingleton<PersistableMessagesBus>();
        // All three forwarding registrations resolve the same PersistableMessagesBus, so
        // publishing, subscribing and dispatching share one queue and one in-memory bus.
        services.AddSingleton<IMessageBus>(x => x.GetRequiredService<PersistableMessagesBus>());
        services.AddSingleton<IDispatchPendingMessages>(x => x.GetRequiredService<PersistableMessagesBus>());
        services.AddSingleton<IPublishMessage>(x => x.GetRequiredService<PersistableMessagesBus>());
        
        if (options.UseMessagesProcessing)
        {
            services.AddHostedService<DispatchPendingMessagesHostedService>();
        }

        return services;
    }

    public class PersistableMessagingOptions
    {
        private readonly IServiceCollection _services;

        /// <summary>
        /// Set only by AddMessagesProcessing; it decides whether the hosted service is registered.
        /// </summary>
        internal bool UseMessagesProcessing;

        internal MessageHandlersMap? HandlersMap;

        internal string? SqlServerConnectionString;

        internal PersistableMessagingOptions(IServiceCollection services)
        {
            _services = services;
        }

        /// <summary>
        /// Use SQL Server for messages storing
        /// </summary>
        /// <param name="connectionString">SQL Server connection string</param>
        public void UseSqlServer(string connectionString)
        {
            ArgumentException.ThrowIfNullOrEmpty(connectionString);
            
            SqlServerConnectionString = connectionString;
        }

        /// <summary>
        /// A second call replaces HandlersMap with one built only from the second builder. The
        /// builder receives the same service collection, so handler registrations made through
        /// builder.Services land next to these ones.
        /// </summary>
        public void AddMessagesProcessing(Action<HandlersMapBuilder> configureHandlers)
        {
            UseMessagesProcessing = true;

            var builder = new HandlersMapBuilder(_services);
            
            configureHandlers(builder);
            
            HandlersMap = builder.Build();
        }
    }

    private static class PersistableMessagingOptionsValidator
    {
        public static void Validate(PersistableMessagingOptions? options)
        {
            // Rejects a configuration that enables processing without a handlers map.
            if (options is not null && options.UseMessagesProcessing && options.HandlersMap is null)
            {
                throw new InvalidOperationException("Message handlers map is not configured");
            }
            
            // A connection string is required in every configuration, with or without processing.
            if (string.IsNullOrEmpty(options.SqlServerConnectionString))
            {
                throw new InvalidOperationException("SQL Server connection string is not configured");
            }
        }
    }
}
