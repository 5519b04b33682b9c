/*
 * Binds IRecognizeIssueSummary to the ChatGPT-based engine, so consumers of that interface receive
 * it as a new instance per resolution.
 */
using Autofac;
using TaskManager.Infrastructure.Recognition.Issues.Summary;
using TaskManager.Infrastructure.Recognition.Issues.Summary.Engines;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class IssueSummariesRecognitionModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<ChatGptIssueSummaryRecognitionEngine>()
			.As<IRecognizeIssueSummary>();
	}
}
