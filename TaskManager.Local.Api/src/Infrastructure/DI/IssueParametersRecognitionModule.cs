/*
 * Registers the recognition engine factory under its interfaces. The two engines are registered as
 * concrete classes only, so no interface resolves them, and each resolution builds a new instance.
 */
using Autofac;
using TaskManager.Infrastructure.Recognition.Issues.Parameters;
using TaskManager.Infrastructure.Recognition.Issues.Parameters.Engines;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class IssueParametersRecognitionModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<IssueParametersRecognitionEngineFactory>().AsImplementedInterfaces();
		builder.RegisterType<ExactMatchingAssigneeRecognitionEngine>().AsSelf();
		builder.RegisterType<OpenAiIssueParametersRecognitionEngine>().AsSelf();
	}
}
