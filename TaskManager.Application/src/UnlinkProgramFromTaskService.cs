/*
 * Removes one program link from a task and spreads the consequences to other tasks, editor events
 * and presenters. UnlinkBy sends the task repository a command that runs an update lambda over the
 * tasks linking the program, and it registers four Handle overloads for the domain events that
 * task.Execute raises. Each handler pairs an event sent through the event handler with messages to
 * the task manager presenter and the task presenter, both found by GetPresenters. Failures inside
 * the update lambda are reported on the return channel as SystemErrorResult. Success is reported
 * only from the ProgramUnlinked handler.
 */
using AgentModel;
using AgentModel.Contract;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using TaskManager.Application.BoundaryObjects;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Commands;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Application.Messages.Repositories;
using EditorModule.Messages.Events;
using UniformResourceName;
using static FunctionalProgramming.Prelude;

namespace TaskManager.Application;

internal sealed class UnlinkProgramFromTaskService(
	IRepositoryAgent<TaskAggregate> taskRepository,
	IRepositoryAgent<Domain.TaskManager> taskManagerRepository,
	[InjectAgent(InjectingAgentType.TaskPresenterManager)]
	IReplyAgent taskPresenterManager,
	IDomainHandlers domainHandlers,
	[InjectAgent(InjectingAgentType.TaskManagerPresenterManager)]
	IReplyAgent taskManagerPresenterManager,
	IEventHandler eventHandler)
	: IUnlinkProgramFromTaskService
{
	private readonly IRepositoryAgent<Domain.TaskManager> _taskManagerRepository = taskManagerRepository;
	private readonly IRepositoryAgent<TaskAggregate> _taskRepository = taskRepository;
	private readonly IDomainHandlers _domainHandlers = domainHandlers;
	private readonly IEventHandler _eventHandler = eventHandler;
	private readonly IReplyAgent _taskManagerPresenterManager = taskManagerPresenterManager;
	private readonly IReplyAgent _taskPresenterManager = taskPresenterManager;

	/// <summary>
	/// programExecutionOrder picks which link to remove when the same program is linked to the task
	/// more than once. The link must match both the name and the order.
	/// </summary>
	public Task UnlinkBy(
		string programName,
		int programExecutionOrder,
		Guid taskComponentUId,
		IMessageChannel<SuccessfulResult> returnChannel)
		=> Prelude.Some(new ProgramName(programName))
			.Tap(async prgName =>
			{
				// The repository only passes in tasks that satisfy
				// AtLeastOneProgramToTaskBelongingSpecification for prgName. If the given task is
				// not among them, or no single link matches the name and order,
				// InvalidOperationException is thrown. TryCatch turns that into a
				// SystemErrorResult. SingleOrDefault also throws when there are duplicates, which
				// ends up on the same path. The steps run in a set order: unlink, then clear the
				// multi-call error, then report fixed errors. The later steps look at the tasks
				// after UnlinkPrograms has run.
				await _taskRepository.Send(new UpdateTasksBySpecification(
							async tasks => await TryCatch(() =>
									tasks
										.Where(task => task.ComponentUId == taskComponentUId)
										.SingleOrDefault()
										.AsOption()
										.OrElse(() => throw new InvalidOperationException())
										.Tap(task =>
											Prelude.Some(task)
												.Map(_ => task.LinkedPrograms.Where(l =>
													l.ProgramName == prgName &&
													l.Order == programExecutionOrder).SingleOrDefault()
													.AsOption()
													.GetOrElse(() => throw new InvalidOperationException()))
												.Tap(programLink => task.Execute(new UnlinkPrograms([programLink])))
												.Tap(_ => FindSingleTaskWithSingleLinkBy(prgName, tasks)
													.Tap(t => t.Execute(new RemoveProgramError<MultiProgramCallError>(prgName))))
												.Tap(_ => UpdateTasksErrors(tasks))
												.Ignore()))
								.MatchError(
									async ex => await returnChannel.Send(new SystemErrorResult(ex)),
									default),
							new AtLeastOneProgramToTaskBelongingSpecification([prgName]),
							_domainHandlers.RegisterHandler<ProgramUnlinked>(ev => Handle(ev, returnChannel))
								.AddHandler<HighPriorityProgramErrorChanged>(Handle, _domainHandlers)
								.AddHandler<ProgramLinkBecomeValid>(Handle, _domainHandlers)
								.AddHandler<ProgramLinkOrderChanged>(Handle, _domainHandlers)));
			});

	/// <summary>
	/// Sends success to the caller and, at the same time, tells each presenter that is present to
	/// drop the program row identified by name and order. An absent presenter gets nothing.
	/// </summary>
	private Task Handle(
		ProgramUnlinked e,
		IMessageChannel<SuccessfulResult> returnChannel)
		=> Task.WhenAll(
			returnChannel.Send(SuccessfulResult.Instance).AsTask(),
			GetPresenters(e.TaskComponentUId, e.TaskUniqueId)
				.SelectMany(async presenters =>
								await Task.WhenAll(
									presenters.Item2.Tap(async presenter => await presenter.Send(
										new Messages.TaskPresenter.RemoveProgramFromTask(
											e.ProgramName.Value,
											e.ProgramExecutionOrder))),
									presenters.Item1.Tap(async presenter => await presenter.Send(
										new Messages.TaskManagerPresenter.RemoveProgramFromTask(e.TaskUniqueId,
											e.ProgramName.Value,
											e.ProgramExecutionOrder)))
								)));

	/// <summary>
	/// Runs once per link in error. The title and message are built once and reused for the editor
	/// event and the task presenter. GetPresenters is asked again for every link. For example,
	/// three invalid links lead to three presenter lookups and three ProgramLinkBecameInvalidEvent
	/// sends.
	/// </summary>
	private Task Handle(
		HighPriorityProgramErrorChanged ev)
		=> ev.ProgramLinksWithError.ForEach(
			link =>
				Prelude.Some(link)
					.Map(_ => (ErrorMessage: Translator.ToErrorMessage(ev.ProgramLinkError.Error),
						ErrorTitle: Translator.ToErrorTitle(ev.ProgramLinkError.Error, link.ProgramName)))
					.Tap(texts => Task.WhenAll(
						_eventHandler.Send(
							new ProgramLinkBecameInvalidEvent
							{
								SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
								TaskComponentUId = ev.TaskComponentUId,
								ProgramLinkOrder = link.Order,
								ErrorTitle = texts.ErrorTitle,
								ErrorMessage = texts.ErrorMessage,
								ProgramName = link.ProgramName.Value,
								Image = Translator.From(ev.ProgramLinkError.Error),
							}),
						GetPresenters(ev.TaskComponentUId, ev.TaskUniqueId)
							.SelectMany(async presenters => await Task.WhenAll(
								presenters.Item1.Tap(async presenter => await presenter.Send(
									new Messages.TaskManagerPresenter.UpdateTaskErrors(ev.TaskUniqueId,
										[Translator.From(link, ev.ProgramLinkError)]))),
								presenters.Item2.Tap(async presenter =>
									await presenter.Send(
										new Messages.TaskPresenter.MarkProgramAsInvalid(link.ProgramName.Value,
											texts.ErrorTitle,
											texts.ErrorMessage,
											Translator.From(ev.ProgramLinkError.Error))))))))
					.Ignore());

	/// <summary>
	/// Passing None to Translator.From stands for "no error". The same image value goes to the
	/// editor event and to the task presenter. The task manager presenter gets the link paired with
	/// None so it can clear its error entry.
	/// </summary>
	private Task Handle(ProgramLinkBecomeValid ev)
		=> Task.WhenAll(_eventHandler.Send(new ProgramLinkBecomeValidEvent
		{
			SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
			TaskComponentUId = ev.TaskComponentUId,
			ProgramLinkOrder = ev.ProgramLink.Order,
			ProgramName = ev.ProgramLink.ProgramName.Value,
			Image = Translator.From(None)
		}),
		GetPresenters(ev.TaskComponentUId, ev.TaskUniqueId)
			.SelectMany(async presenters => await Task.WhenAll(
					presenters.Item2.Tap(async presenter =>
						await presenter.Send(new Messages.TaskPresenter.RemoveProgramLinkError(ev.ProgramLink.ProgramName.Value,
							Translator.From(None)))),
					presenters.Item1.Tap(async presenter => await presenter.Send(
						new Messages.TaskManagerPresenter.UpdateTaskErrors(ev.TaskUniqueId,
							[Translator.From(ev.ProgramLink, None)])))
				)
			));

	/// <summary>
	/// Checks every task the update loaded, not only the one that was unlinked. Each task whose
	/// GetLastError is empty gets a ComponentErrorFixedEvent. Tasks that still have an error send
	/// nothing.
	/// </summary>
	private Task UpdateTasksErrors(
		FList<TaskAggregate> tasks)
		=> tasks.ForEach(task =>
		{
			var error = task.GetLastError();
			return error.Match(
				_ => Task.CompletedTask,
				() => _eventHandler.Send(new ComponentErrorFixedEvent
				{
					SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
					ComponentUId = task.ComponentUId
				}));
		});

	/// <summary>
	/// Forwards both the old and the new order, so presenters can find the link by its old position
	/// and move it.
	/// </summary>
	private Task Handle(
		ProgramLinkOrderChanged e)
		=> Task.WhenAll(
			_eventHandler.Send(new ProgramLinkOrderChangedEvent()
			{
				SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
				TaskComponentUId = e.TaskComponentUId,
				ProgramName = e.ProgramName.Value,
				NewOrder = e.NewOrder,
				OldOrder = e.OldOrder
			}),
			GetPresenters(e.TaskComponentUId, e.TaskUniqueId)
				.SelectMany(async presenters =>
					await Task.WhenAll(
						presenters.Item1.Tap(async presenter =>
							await presenter.Send(new Messages.TaskManagerPresenter.UpdateProgramLinkOrder(e.TaskUniqueId, e.ProgramName.Value,
								e.OldOrder, e.NewOrder))),
						presenters.Item2.Tap(async presenter => await presenter.Send(
							new Messages.TaskPresenter.UpdateProgramLinkOrder(e.ProgramName.Value, e.OldOrder, e.NewOrder)))
					)));

	/// <summary>
	/// First resolves the task manager's component id from the task's unique id. If the repository
	/// answers None, InvalidOperationException is thrown. The task presenter is looked up directly
	/// by taskComponentUId. Each lookup is wrapped as an Option, and the handlers send to it
	/// through Tap.
	/// </summary>
	private Task<(Option<IAgent> TaskManagerPresenter, Option<IAgent> TaskPresenter)> GetPresenters(
		Guid taskComponentUId,
		Guid taskUniqueId)
		=> Prelude.Lift((taskManagerPresenter, taskPresenter) =>
				Task.FromResult((taskManagerPresenter, taskPresenter)),
				_taskManagerRepository.Ask<Option<Guid>>(new LoadTaskManagerComponentUIdByTaskUId(taskUniqueId))
					.Match(taskManagerComponentUId => _taskManagerPresenterManager.Ask<IAgent>(
							new GetPresenterByComponentUId(
								taskManagerComponentUId)).AsOption(),
						() => throw new InvalidOperationException()),
				_taskPresenterManager.Ask<IAgent>(new GetPresenterByComponentUId(taskComponentUId))
					.AsOption())
			.Unwrap();

	private static Option<TaskAggregate> FindSingleTaskWithSingleLinkBy(
		ProgramName programName,
		FList<TaskAggregate> tasks)
	{
		// Keeps the list only when the links to the program, summed over all tasks, total exactly
		// one. This means a single call of the program remains after the unlink.
		var output = Prelude.Some(tasks)
			.Where(list => list.Sum(t => t.GetProgramLinksCountByProgramName(programName)) == 1);

		// Because the sum is one, at most one task can have a count of one. Aggregate returns that
		// task. For example, counts [0, 1, 0] give the second task, while counts [1, 1] fail the
		// filter above and give None.
		return output.Match(list =>
				list.Aggregate((Option<TaskAggregate>)None,
					(acc, current) => current.GetProgramLinksCountByProgramName(programName) == 1 ? current : acc),
			() => None);
	}
}
