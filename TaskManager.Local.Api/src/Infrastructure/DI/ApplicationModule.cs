/*
 * Autofac module whose Load registers the application's services, each with an explicit lifetime:
 * message handlers found in the infrastructure assembly, an application-info instance, identifier
 * generation, termination monitoring, and the issue, project and workgroup-context services.
 */
using Autofac;
using TaskManager.Application.DomainArchiving;
using TaskManager.Application.Issues;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.IssueNotifications;
using TaskManager.Application.Projects;
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Client.Api.Migration;
using TaskManager.Common.IdGeneration;
using TaskManager.Extensions.Diagnostics;
using TaskManager.Infrastructure.IdGeneration;
using TaskManager.Infrastructure.Issues;
using TaskManager.Messaging.Abstractions.Handlers;

namespace TaskManager.Local.Api.Infrastructure.DI
{
    public class ApplicationModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Every public type in the infrastructure assembly that implements IMessageHandler is
            // registered under all its interfaces and also as its concrete type, so it resolves
            // either way.
            builder.RegisterAssemblyTypes(TaskmanAssemblies.Infrastructure).PublicOnly()
                .Where(x => x.IsAssignableTo<IMessageHandler>())
                .AsImplementedInterfaces()
                .AsSelf();

            builder.RegisterInstance(new ApplicationInfo(ApplicationDescriptor.Instance)).As<ApplicationInfo>();

            // One NullIdentifiersGenerator object is created here and captured by the lambda, so
            // although the registration is per lifetime scope, every scope receives this same
            // object.
            var defaultGenerator = new NullIdentifiersGenerator();
            builder.Register(c => defaultGenerator).As<IGenerateIdentifier>().InstancePerLifetimeScope();
            builder.RegisterType<UserIdentifiersGeneratorsRegistry>().AsSelf().SingleInstance();

            // The worker is one shared instance. The monitoring service takes Autofac's default
            // per-dependency lifetime, so each resolve builds a new one.
            builder.RegisterType<ApplicationTerminationMonitorWorker>().AsSelf().SingleInstance();
            builder.RegisterType<ApplicationTerminationMonitoringService>().AsSelf();

            builder.RegisterType<IssueCollaboratorsService>().AsSelf().InstancePerDependency();
            builder.RegisterType<IssueLifecycleProvider>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<IssueListsAssignationProvider>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<IssueNotificationsProvider>().AsImplementedInterfaces().InstancePerLifetimeScope();
            // These two are singletons, so any dependencies they take at construction are held for
            // the container's whole lifetime.
            builder.RegisterType<IssueResolvingService>().As<IResolveIssue>().SingleInstance();
            builder.RegisterType<ReopenIssueService>().As<IReopenIssue>().SingleInstance();
            builder.RegisterType<IssueListsAssignationService>().AsSelf().InstancePerDependency();
            builder.RegisterType<VirtualUsersService>().AsSelf().InstancePerDependency();
            // No lifetime is given, so Autofac's default per-dependency lifetime applies.
            builder.RegisterType<WorkgroupIssuesSelector>().AsImplementedInterfaces();

            builder.RegisterType<PropagateProjectIssueLocksService>().As<IPropagateProjectIssueLocks>().InstancePerLifetimeScope();
            builder.RegisterType<ProjectIssueDataSynchronizationService>().As<ISynchronizeProjectIssueData>().InstancePerLifetimeScope();

            builder.RegisterType<DetachIssueFromWorkgroupContextsService>().As<IDetachIssueFromWorkgroupContextsService>().InstancePerLifetimeScope();
        }
    }
}
