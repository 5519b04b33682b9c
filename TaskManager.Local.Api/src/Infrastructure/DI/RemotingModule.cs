/*
 * Registers what talks to the remote event-stream server: its address and API-version settings, a
 * set of HTTP message handlers, the services that fetch and batch remote events, the stream
 * monitors and observer, and the remote API-key repository. Each message handler is registered
 * only as its concrete type and built fresh on each resolution, so whatever composes an HTTP
 * pipeline asks for each handler by type and gets its own instance. The observer is one shared
 * instance, while the user-profile monitor and the monitor factory live per lifetime scope.
 */
using Autofac;
using Microsoft.Extensions.Configuration;
using TaskManager.Extensions.Http.MessageHandlers;
using TaskManager.Infrastructure.ApiKeys;
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

namespace TaskManager.Local.Api.Infrastructure.DI {

    public class RemotingModule : Module {

        protected override void Load(ContainerBuilder builder) {
            base.Load(builder);

            // The configuration class is private and nested, so it is reachable only through the
            // interfaces registered here.
            builder.RegisterType<RemoteEventStreamsConfiguration>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            builder.RegisterType<EnableLoopbackProxyHttpMessageHandler>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<UserAuthorizationHttpMessageHandler>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<RevokeForbiddenAccessTokenHttpMessageHandler>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<AppendApplicationNameHttpMessageHandler>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<AppendInstanceIdHttpMessageHandler>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<OfflineServerHttpMessageHandler>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<RemoteEventStreamsSupportedApiVersionHttpMessageHandler>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<AuthApiSupportedApiVersionHttpMessageHandler>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<UnsupportedApiVersionHttpMessageHandler>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<RemoteEventsListService>()
                .AsSelf()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<DefaultRemoteEventStreamServerUnavailableHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<RemoteStreamsEventsRangesRequestsBuilder>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<NoOpFailedRemoteEventsFetchHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<RemoteEventStreamsHeads>()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<RemoteBatchEventStream>()
                .AsSelf()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<NoRemoteEventsStreamTransaction>()
                .AsSelf()
                .AsImplementedInterfaces()
                .InstancePerDependency();

            builder.RegisterType<UserProfilesRemoteEventsStreamMonitor>()
                .AsSelf()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            builder.RegisterType<AutofacRemoteEventsStreamMonitorFactory>()
                .AsSelf()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            // One observer for the whole container, returned both for its concrete type and for
            // its interfaces.
            builder.RegisterType<RemoteEventsStreamObserver>()
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Unlike the user-profile monitor, this one is reachable only by its concrete type and
            // is new on every resolution.
            builder.RegisterType<RemoteEventsStreamMonitor>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<ApiKeysRemoteRepository>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Reads both settings once, when the instance is built, and a new lifetime scope builds a
        /// new instance that reads the configuration again. Colon-separated keys address nested
        /// sections, so the value can come from an events_stream, remote, base_address section in
        /// JSON or from an events_stream__remote__base_address environment variable.
        /// </summary>
        private class RemoteEventStreamsConfiguration(IConfiguration configuration) : IConfigureRemoteEventStreams {

            /// <summary>
            /// A missing setting falls back to the default. A value that is not an absolute URI
            /// makes the Uri constructor throw, which fails resolution of this configuration.
            /// </summary>
            public Uri BaseAddress { get; } =
                new Uri(configuration.GetValue(
                    "events_stream:remote:base_address",
                    "http://localhost:5001"));

            /// <summary>
            /// Kept as a string, and a missing key falls back to the built-in default.
            /// </summary>
            public string ApiVersion { get; } =
                configuration.GetValue("events_stream:remote:api_version", "16.0");
        }

    }

}
