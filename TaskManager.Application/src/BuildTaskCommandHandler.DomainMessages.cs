/*
 * Builds a task component on request. It loads the task by component id and replies on the
 * request's return channel with a build result. When the task has program link errors, it replies
 * instead with an error result listing them. A task that cannot be loaded throws
 * InvalidOperationException.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using EditorModule.MessageSystem;
using EditorModule.MessageSystem.CommandHeaders;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using FunctionalProgramming;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages.Repositories;
using ProgramLink = EditorModule.Messages.ProgramLink;

namespace TaskManager.Application
{
	public sealed class BuildTaskService : IBuildTaskService
	{
		private readonly IRepositoryAgent<Domain.Task.TaskAggregate> _taskRepository;
		public BuildTaskService(IRepositoryAgent<Domain.Task.TaskAggregate> taskRepository)
		{
			_taskRepository = taskRepository;
		}

		public Task Handle(BuildTask msg)
			=> _taskRepository.Ask<Domain.Task.TaskAggregate>(new LoadTaskByComponentUId(msg.ComponentUId))
				.AsOption()
				.Match(
					task =>
						task.ProgramLinkErrors.IsEmpty ? msg.Header.ReturnChannel.Send(GetBuildResult(task)) :
						msg.Header.ReturnChannel.Send(GetErrorResult(task)),
					() => throw new InvalidOperationException());

		/// <summary>
		/// Each program link error is translated to a user project error, tagged with the task
		/// plugin name and the task's name.
		/// </summary>
		private static UserProjectErrorResult GetErrorResult(Domain.Task.TaskAggregate task)
			=> new UserProjectErrorResult(To(task.ProgramLinkErrors).ToImmutableArray(), Constants.TaskPluginName, task.Name);

		private static FList<UserProjectError> To(FList<ProgramLinkError> programLinkErrors)
			=> programLinkErrors.Select(Translator.To);

		/// <summary>
		/// Properties are listed in the order priority, period, run count. Linked programs are
		/// translated in the order the task holds them.
		/// </summary>
		private static BuildComponentResult GetBuildResult(TaskAggregate task)
			=> new BuildComponentResult()
			{
				BuildedComponent = new BuildedTaskComponent
				{
					UniqueId = task.ComponentUId,
					Name = task.Name,
					Properties = ImmutableArray.Create(Translator.To(task.Priority), Translator.To(task.Period), Translator.To(task.RunCount)),
					LinkedPrograms = task.LinkedPrograms.Select(Translator.To).ToImmutableArray()
				}
			};
	}
}
