/*
 * Holds four Autofac modules. They register ping-metric listeners scanned from this assembly, the
 * schema migrator and migration steps scanned from the client API assembly, the issue lifecycle
 * monitoring service, data service, worker and query builder, and the two push notification
 * services, which are kept as one instance per container.
 */
using Autofac;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Issues.Lifecycle;
using TaskManager.Infrastructure.Performance.Listeners;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications;
using TaskManager.Infrastructure.PushNotifications.UserProfileNotifications;
using TaskManager.Local.Api.Infrastructure.DataAccess;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class MetricsModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		// ThisAssembly is the assembly that declares this module, so internal listener classes
		// here are picked up as well. Each listener is exposed only through its interfaces.
		builder.RegisterAssemblyTypes(ThisAssembly)
			.PublicOrInternalOnly()
			.Where(x => x.IsClass && !x.IsAbstract && typeof(IPingMetricsEventListener).IsAssignableFrom(x))
			.AsImplementedInterfaces()
			.InstancePerLifetimeScope();
	}
}

public class MigrationModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		base.Load(builder);
		builder.RegisterType<Infrastructure.Migration.SchemaMigrator>().AsImplementedInterfaces().InstancePerLifetimeScope();
		// Migration steps are registered as themselves and as their interfaces, new per
		// resolution, so a consumer of IEnumerable<IMigrationStep> receives every scanned step.
		builder.RegisterAssemblyTypes(TaskmanAssemblies.ClientApi)
			.PublicOnly()
			.Where(x => typeof(Client.Api.Migration.IMigrationStep).IsAssignableFrom(x))
			.AsSelf()
			.AsImplementedInterfaces()
			.InstancePerDependency();
	}
}

public class MonitorIssuesLifecyclesModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<MonitorIssuesLifecyclesService>().As<IMonitorIssuesLifecycles>().InstancePerDependency();
		builder.RegisterType<MonitorIssuesLifecyclesDataService>().As<IMonitorIssuesLifecyclesDataService>().InstancePerDependency();
		// The worker is one per container, so any services it takes through its constructor are
		// built once along with it, even though they are registered per dependency.
		builder.RegisterType<MonitorIssuesLifecyclesWorker>().AsSelf().SingleInstance();
		builder.RegisterType<LocalIssuesLifecycleMonitorQueryBuilder>().AsImplementedInterfaces().InstancePerDependency();
	}
}

public class PushNotificationsModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		base.Load(builder);
		builder.RegisterType<UserProfileNotificationsService>().AsSelf().SingleInstance();
		builder.RegisterType<BalloonNotificationsService>().AsSelf().SingleInstance();
	}
}
