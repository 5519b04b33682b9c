/*
 * Registers the service that moves an issue to its next lifecycle stage, one instance per lifetime
 * scope.
 */
using Autofac;
using TaskManager.Application.Issues;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class IssueLifecycleModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<MoveIssueToNextLifecycleStageService>().AsImplementedInterfaces().InstancePerLifetimeScope();
	}
}
