/*
 * Registers SignalR connection support: a shared connection user id provider, the static
 * connection events source and a no-op user connections registry.
 */
using Autofac;
using TaskManager.Infrastructure.Net.SignalR;
using TaskManager.Local.Api.Infrastructure.Messages.SignalR;

namespace TaskManager.Local.Api.Infrastructure.DI {

    public class SignalRServerModule : Module {

        protected override void Load(ContainerBuilder builder) {
            base.Load(builder);

            builder.RegisterType<ConnectionUserIdProvider>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Every injection point receives the static Instance object itself, so injected
            // consumers and direct readers of the field share one source.
            builder.RegisterInstance(SignalRConnectionsEventsSource.Instance)
                .AsImplementedInterfaces();

            builder.RegisterType<NoOpUserSignalrConnectionsRegistry>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }

    }

}
