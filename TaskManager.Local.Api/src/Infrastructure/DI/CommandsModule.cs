/*
 * Registers the command pipeline in Autofac: a per-scope command bus and user queue, dispatchers,
 * the serializer, and the validators and handlers found by scanning the Application assembly.
 * Services registered per lifetime scope are shared by everything resolved inside one scope. The
 * three singletons at the end live in the root container. Callers that ask for IEnqueueCommand get
 * the observable proxy, which is built around the scope's UserCommandsQueue.
 */
using Autofac;
using System.Reflection;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.DomainEventsObservers.Policies;
using TaskManager.Infrastructure.EventsStore;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Local.Api.Infrastructure.Commands;
using Module = Autofac.Module;


namespace TaskManager.Local.Api.Infrastructure.DI;

public class CommandsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<CommandsBus>().AsImplementedInterfaces().InstancePerLifetimeScope();

        builder.RegisterType<UndefinedCommandsDispatcher>().As<IDispatchCommand>().InstancePerLifetimeScope();
        builder.RegisterType<BackgroundServiceCommandsDispatcher>().AsSelf().SingleInstance();

        // No lifetime is set, so Autofac's default applies: every resolve runs this lambda and
        // builds a detached dispatcher builder bound to the resolving scope's ICommandsBus.
        builder.Register(c =>
        {
            var commandsBus = c.Resolve<ICommandsBus>();

            return LocalPolicyCommandsDispatcherBuilder.CreateDetachedLocalPolicyCommandsDispatcher(commandsBus);
        }).As<IBuildLocalPolicyCommandsDispatcher>();

        builder.RegisterType<PolicyCommandsDispatcherBuilder>().AsImplementedInterfaces();
        // Every public type in the Application assembly that implements IValidateCommand is
        // registered under all its interfaces, with a new instance per resolve, so a new validator
        // class is picked up with no change here.
        builder.RegisterAssemblyTypes([TaskmanAssemblies.Application])
            .PublicOnly()
            .Where(x => x.IsAssignableTo<IValidateCommand>())
            .AsImplementedInterfaces()
            .InstancePerDependency();
        builder.RegisterType<AutofacCommandValidatorsFactory>().AsImplementedInterfaces().InstancePerDependency();

        builder.RegisterAssemblyTypes([TaskmanAssemblies.Application])
            .PublicOnly()
            .Where(x => x.IsAssignableTo<IHandleCommand>())
            .AsImplementedInterfaces()
            .InstancePerDependency();
        builder.RegisterType<AutofacCommandHandlerFactory>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<CommandsSerializer>().AsImplementedInterfaces().SingleInstance();

        builder.RegisterType<UserObservableCommandsQueueProxy>().AsSelf().InstancePerLifetimeScope();

        builder
            .RegisterType<UserCommandsQueue>()
            .AsSelf()
            .AsImplementedInterfaces()
            .InstancePerLifetimeScope();

        // The lambda returns the same static instance every time, so per-dependency here only
        // means the lambda is re-run.
        builder.Register(c => NoSourceCommandProvider.Instance).As<IProvideSourceCommandId>().InstancePerDependency();

        builder.RegisterType<UncommittedCommandsQueue>().AsImplementedInterfaces().InstancePerLifetimeScope();
        // This comes after the UserCommandsQueue registration, so under Autofac's
        // last-registration-wins rule it becomes the default IEnqueueCommand. The TypedParameter
        // supplies the scope's queue for the proxy's IEnqueueCommand constructor argument. Without
        // it, the proxy would resolve IEnqueueCommand through this same registration, which is a
        // circular dependency.
        builder.Register(c =>
        {
            var queue = c.Resolve<UserCommandsQueue>();
            return c.Resolve<UserObservableCommandsQueueProxy>(new TypedParameter(
                typeof(IEnqueueCommand),
                queue
            ));
        }).As<IEnqueueCommand>().InstancePerLifetimeScope();

        builder.RegisterType<CommandsExecutor>()
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // Singletons are created from the root container, so their constructor dependencies are
        // resolved there and not in any child lifetime scope.
        builder.RegisterType<UserCommandsQueuesMonitor>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<RemoteChangesFetchObserver>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<ChangesPushObserver>().AsImplementedInterfaces().SingleInstance();
    }
}
