/*
 * Wires up Autofac for background-service work. BeginBackgroundServiceScope starts a tagged child
 * scope and runs SetupBackgroundServiceServices on its builder, which gives the scope its own
 * commands dispatcher and a detached local-policy dispatcher builder. Components registered with
 * WithBackgroundWorkerServices then receive that concrete dispatcher for their IDispatchCommand
 * parameter, taken from the scope they are resolved in.
 */
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.DomainEventsObservers.Policies;

namespace TaskManager.Infrastructure.DI;

public static class BackgroundServiceScopeExtensions
{
    public static IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle>
        WithBackgroundWorkerServices<TLimit,TReflectionActivatorData,TStyle>(
            this IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle> registration)
        where TReflectionActivatorData : ReflectionActivatorData
    {
        return registration
            .UseBackgroundServiceCommandsDispatcher();
    }

    public static IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle>
        UseBackgroundServiceCommandsDispatcher<TLimit,TReflectionActivatorData,TStyle>(
            this IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle> registration)
        where TReflectionActivatorData : ReflectionActivatorData
    {
        // The parameter is matched by type alone, so every constructor parameter typed
        // IDispatchCommand gets BackgroundServiceCommandsDispatcher. This overrides any other
        // IDispatchCommand registration that would otherwise be chosen.
        return registration
            .WithParameter(
                new ResolvedParameter(
                    (x, y) => x.ParameterType == typeof(IDispatchCommand),
                    (pi, ctx)=> ctx.Resolve<BackgroundServiceCommandsDispatcher>()
                    )
                );
    }

    public static ILifetimeScope BeginBackgroundServiceScope(this ILifetimeScope parentScope)
    {
        var scope = parentScope.BeginLifetimeScope("ping:background-service-scope", builder =>
        {
            builder
                .SetupBackgroundServiceServices();
        });

        return scope;
    }

    /// <summary>
    /// The dispatcher is registered As&lt;IDispatchCommand&gt; and AsSelf under
    /// InstancePerLifetimeScope, so the interface and the concrete type resolve to the same
    /// instance within one background scope.
    /// </summary>
    public static ContainerBuilder SetupBackgroundServiceServices(this ContainerBuilder backgroundServiceScopeBuilder)
    {
        // Commands Dispatcher
        backgroundServiceScopeBuilder
            .RegisterType<BackgroundServiceCommandsDispatcher>()
            .As<IDispatchCommand>()
            .AsSelf()
            .InstancePerLifetimeScope();

        // No lifetime is given here, so every resolve builds a fresh builder with an unknown
        // device id. Because each builder accumulates its own source events, separate consumers do
        // not share them.
        backgroundServiceScopeBuilder
            .Register(c => LocalPolicyCommandsDispatcherBuilder.CreateDetachedLocalPolicyCommandsDispatcher(c.Resolve<ICommandsBus>()))
            .As<IBuildLocalPolicyCommandsDispatcher>();

        return backgroundServiceScopeBuilder;
    }
}
