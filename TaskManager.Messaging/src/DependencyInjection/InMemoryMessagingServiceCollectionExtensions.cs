/*
 * Registers one InMemoryMessageBus singleton and exposes it as both IMessageBus and
 * IPublishMessage.
 */
namespace TaskManager.Messaging.DependencyInjection;

using Abstractions.Bus;
using Microsoft.Extensions.DependencyInjection;

public static class InMemoryMessagingServiceCollectionExtensions
{
    public static IServiceCollection AddInMemoryMessaging(this IServiceCollection services)
    {
        services.AddSingleton<InMemoryMessageBus>();
        // Both interfaces forward to the same instance, so handlers subscribed through IMessageBus
        // receive messages published through IPublishMessage.
        services.AddSingleton<IMessageBus>(x => x.GetRequiredService<InMemoryMessageBus>());
        services.AddSingleton<IPublishMessage>(x => x.GetRequiredService<InMemoryMessageBus>());

        return services;
    }
}
