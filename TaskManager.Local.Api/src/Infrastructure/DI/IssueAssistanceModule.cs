/*
 * Registers the issue assistant factory, assistant, command dispatcher and AI assistant provider
 * under their interfaces, all with Autofac's default lifetime, so each resolution builds a new
 * instance.
 */
using Autofac;
using TaskManager.Client.Api.IssueAssistance.Infrastructure;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class IssueAssistanceModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<IssueAssistantsFactory>().AsImplementedInterfaces();
		builder.RegisterType<IssueAssistant>().AsImplementedInterfaces();
		builder.RegisterType<AssistantCommandsDispatcher>().AsImplementedInterfaces();
		builder.RegisterType<AiAssistantProvider>().AsImplementedInterfaces();
	}
}
