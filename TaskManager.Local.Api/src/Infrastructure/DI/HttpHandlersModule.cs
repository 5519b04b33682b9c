/*
 * Registers the two HTTP message handlers as their concrete types, with a new instance built for
 * each resolution.
 */
using Autofac;
using TaskManager.Extensions.Mvc.Problems;
using TaskManager.Infrastructure.Auth;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class HttpHandlersModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<UserAuthorizationHttpMessageHandler>().AsSelf().InstancePerDependency();
		builder.RegisterType<HttpProblemsHttpMessageHandler>().AsSelf().InstancePerDependency();
	}
}
