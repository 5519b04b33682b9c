/*
 * Registers the remote maintenance request settings as one instance per container and the user
 * database reset requests as one per lifetime scope.
 */
using Autofac;
using Microsoft.Extensions.Configuration;
using TaskManager.Local.Api.Maintenance;
using TaskManager.Local.Api.Maintenance.Database;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class MaintenanceModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<RemoteRequestsConfiguration>().AsImplementedInterfaces().SingleInstance();
		builder.RegisterType<UserDbResetRequests>().AsSelf().InstancePerLifetimeScope();
	}

	private class RemoteRequestsConfiguration : IConfigureRemoteRequestsHttpClient
	{
		public RemoteRequestsConfiguration(IConfiguration configuration)
		{
			// The address is read once when the singleton is built and falls back to the built-in
			// local address when the key is missing. A value that is not an absolute URI makes the
			// Uri constructor throw.
			BaseAddress = new Uri(configuration.GetValue("maintenance_requests:remote:base_address", "http://localhost:5001"));
		}

		public Uri BaseAddress { get; }
	}
}
