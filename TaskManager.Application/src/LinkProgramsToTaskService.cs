/*
 * Links named programs to a task through the task repository agent and then reacts to the domain
 * events that the link raises. LinkBy sends an update keyed by component UId whose callback runs
 * LinkPrograms on the loaded aggregate, and handlers for ProgramsLinked, ProgramMultiCalled and
 * ProgramLinkOrderChanged travel with that same request. After a successful link, the presenters
 * that exist receive the new programs, the caller receives a SuccessfulResult, and UpdateErrors
 * checks each linked program for use by more than one task. Error paths end in UpdatePresenters,
 * which publishes invalid-link events and marks the program invalid in both presenters.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using System.Collections.Immutable;
using System.Data;
using TaskManager.Application.BoundaryObjects;
using TaskManager.Application.Commands;
using TaskManager.Application.Contracts.Services;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Commands;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages.Repositories;
using static TaskManager.Application.Constants;
using static TaskManager.Application.Domain.Task.Events.ProgramErrorAdded;
using Resources = TaskManager.Application.Properties.Resources;
using EditorModule.MessageSystem;
using EditorModule.MessageSystem.Commands;
using EditorModule.MessageSystem.MessagingMiddleware;
using UniformResourceName;
using EditorModule.MessageSystem.MessagingMiddleware.Middlewares;
using TaskManager.Application.Messages.TaskPresenter;
using TaskManager.Application.Messages.TaskManagerPresenter;
using TaskManager.Application.Messages.PresenterManagers;
using EditorModule.Messages.Events;
using static FunctionalProgramming.Prelude;
using TaskManager.Application.Domain.Task.ValueObjects;
using EditorModule.Messages.Commands;

namespace TaskManager.Application;

internal sealed class LinkProgramsToTaskService : ILinkProgramsToTaskService
{
	private readonly IRepositoryAgent<Domain.TaskManager> _taskManagerRepository;
	private readonly IRepositoryAgent<TaskAggregate> _taskRepository;
	/// <summary>
	/// The two reply agents share one interface and are told apart only by the InjectAgent
	/// attribute on the constructor parameters.
	/// </summary>
	private readonly IReplyAgent _taskManagerPresenterManager;
	private readonly IReplyAgent _taskPresenterManager;
	private readonly IDomainHandlers _domainHandlers;
	private readonly IEventHandler _eventHandler;

	public LinkProgramsToTaskService(IRepositoryAgent<TaskAggregate> taskRepository,
		[InjectAgent(InjectingAgentType.TaskPresenterManager)] IReplyAgent taskPresenterManager,
		[InjectAgent(InjectingAgentType.TaskManagerPresenterManager)] IReplyAgent taskManagerPresenterManager,
		IDomainHandlers domainHandlers,
		IRepositoryAgent<Domain.TaskManager> taskManagerRepository,
		IEventHandler eventHandler)
	{
		_taskRepository = taskRepository;
		_taskPresenterManager = taskPresenterManager;
		_taskManagerPresenterManager = taskManagerPresenterManager;
		_domainHandlers = domainHandlers;
		_taskManagerRepository = taskManagerRepository;
		_eventHandler = eventHandler;
	}

	/// <summary>
	/// Names and orders are parallel arrays passed straight into LinkPrograms. The return channel
	/// gets a SystemErrorResult if the callback fails, or a SuccessfulResult from the
	/// ProgramsLinked handler.
	/// </summary>
	public Task LinkBy(Guid taskComponentUId, ImmutableArray<string> programNames, ImmutableArray<int> programExecutionOrder, IMessageChannel<SuccessfulResult> returnChannel)
	{
		return _taskRepository.Send(
			new UpdateTaskByComponentUId(
				option =>
				{
					try
					{
						// A component UId with no task takes the None branch and throws, and the
						// catch below turns that into a SystemErrorResult.
						option.Match(task => 
						{
							task.Execute(new LinkPrograms(programNames.Select(item => new ProgramName(item)).ToList().ToImmutableArray(), programExecutionOrder));
						}, () => { throw new InvalidOperationException(); });
						return Task.CompletedTask;
					}
					catch (Exception ex)
					{
						// The exception is reported on the return channel instead of escaping the
						// update callback.
						return returnChannel.Send(new SystemErrorResult(ex)).AsTask();
					}								
				},
				taskComponentUId,
				_domainHandlers.RegisterHandler<ProgramsLinked>(ev => Handle(ev, returnChannel))
				.AddHandler<ProgramMultiCalled>(Handle, _domainHandlers)
				.AddHandler<ProgramLinkOrderChanged>(Handle, _domainHandlers)));
	}

	/// <summary>
	/// Names and orders are projected from the same link list, so they stay aligned index by index.
	/// Both presenters receive AddProgramsToTask with no error image, and the success reply is sent
	/// alongside them in one WhenAll. The links are then handed to UpdateErrors.
	/// </summary>
	private Task Handle(ProgramsLinked ev, IMessageChannel<SuccessfulResult> returnChannel)
	{
		return Some(ev.ProgramLinks)
			.Map(list => (list.Select(l => l.ProgramName), list.Select(l => l.Order)))
			.Tap(tuple =>
				Some(tuple.Item1.Select((ProgramName pn) => pn.Value))
					.Tap(names => Task.WhenAll(
						GetTaskPresenter(ev.TaskComponentUId)
							.Tap(presenter => presenter.Send(new Messages.TaskPresenter.AddProgramsToTask(names.ToList().ToImmutableArray(),
								tuple.Item2.ToList().ToImmutableArray(),
								Translator.From((Option<ProgramError>)None)))),
						GetTaskManagerPresenter(ev.TaskUniqueId)
							.Tap(presenter => presenter.Send(new Messages.TaskManagerPresenter.AddProgramsToTask(ev.TaskUniqueId,
								names.ToList().ToImmutableArray(),
								tuple.Item2.ToList().ToImmutableList(),
								Translator.From((Option<ProgramError>)None)))),
						returnChannel.Send(SuccessfulResult.Instance).AsTask()
						)
				)
			)
			.Tap(_ => UpdateErrors(ev.ProgramLinks, ev.TaskComponentUId)).Ignore();
	}

	/// <summary>
	/// A program called more than once gets the forbidden-call message, with the program name
	/// formatted into the title.
	/// </summary>
	private Task Handle(ProgramMultiCalled ev) =>
		UpdatePresenters(
			ev.TaskComponentUId,
			ev.TaskUniqueId,
			ev.ProgramName,
			Resources.MultiProgramCall_IsForbidden,
			string.Format(Resources.MultiProgramCalls, ev.ProgramName));

	/// <summary>
	/// Publishes the order change to the event handler and updates whichever presenters exist, all
	/// combined in one WhenAll.
	/// </summary>
	private Task Handle(ProgramLinkOrderChanged e)
	{
		return Task.WhenAll(
			_eventHandler.Send(new ProgramLinkOrderChangedEvent
			{
				SenderPluginUrn = Urn.FromNss(TaskPluginName),
				TaskComponentUId = e.TaskComponentUId,
				ProgramName = e.ProgramName.Value,
				NewOrder = e.NewOrder,
				OldOrder = e.OldOrder
			}),
			GetTaskPresenter(e.TaskComponentUId)
				.Tap(presenter => presenter.Send(new Messages.TaskPresenter.UpdateProgramLinkOrder(e.ProgramName.Value, e.OldOrder, e.NewOrder))),
			GetTaskManagerPresenter(e.TaskUniqueId)
				.Tap(presenter => presenter.Send(new Messages.TaskManagerPresenter.UpdateProgramLinkOrder(e.TaskUniqueId, e.ProgramName.Value, e.OldOrder, e.NewOrder))));
	}

	/// <summary>
	/// For each link, the tasks that contain that program are selected, and nothing happens unless
	/// more than one matches. For example, if program A is linked to tasks T1 and T2, both match,
	/// and each one that lacks a MultiProgramCallError for A gets AddProgramError. A task that
	/// already has that error, or has no error list, is not changed again; if it is the task being
	/// linked, its invalid-link event is only published again. The ProgramErrorAdded handler sends
	/// new errors on to UpdatePresenters.
	/// </summary>
	private Task UpdateErrors(FList<ProgramLink> programLinks, Guid taskComponentUId)
	{
		// Keeps the repeat notification for the task whose component UId started this call.
		bool Condition(TaskAggregate t) => taskComponentUId == t.ComponentUId;
		return Some(_domainHandlers
				.RegisterHandler<ProgramErrorAdded>(ev => UpdatePresenters(ev.TaskComponentUId, ev.TaskUniqueId, ev.InvalidProgramName, Resources.MultiProgramCall_IsForbidden,
					string.Format(Resources.MultiProgramCalls, ev.InvalidProgramName.Value))))
			.Tap(handler => Task.WhenAll(programLinks.Select(link =>
				_taskRepository.Send(new UpdateTasksBySpecification(tasks => Some(tasks)
						.Where(list => list.Count() > 1)
						.Tap(list => list.ForEach(task => task.ProgramLinkErrors.AsOption()
							.Where(errors => !errors.Any(err => err.Error is MultiProgramCallError && err.ProgramName == link.ProgramName) == true)
							.Tap(_ => task.Execute(new AddProgramError(link.ProgramName, new MultiProgramCallError())))
							.Match(_ => Task.CompletedTask, () => Some(task).Where(Condition).Tap(t => UpdateLinkedProgramsForTask(t, FList.CreateRange<ProgramLink>(new ProgramLink[] { link }), Resources.MultiProgramCall_IsForbidden, string.Format(Resources.MultiProgramCalls, link.ProgramName)))))
						),
					new AtLeastOneProgramToTaskBelongingSpecification(FList.CreateRange<ProgramName>(new ProgramName[] { link.ProgramName })),
					handler)))))
			.Ignore();
	}

	/// <summary>
	/// Loads the task and throws if it is missing. Filters its linked programs to the one named,
	/// then publishes invalid-link and component-error events and marks the program invalid in both
	/// presenters, using the program's highest-priority error as the image.
	/// </summary>
	private Task UpdatePresenters(Guid taskComponentUId, Guid taskUniqueId, ProgramName programName, string errorMessage, string errorTitle)
	{
		bool Condition(ProgramLink l) => l.ProgramName == programName;
		return _taskRepository.Ask(new LoadTaskByComponentUId(taskComponentUId))
			.AsOption()
			.Match(t =>
					Some(t.LinkedPrograms.Where(Condition))
						.Tap(linksWithErrors => Task.WhenAll(
							UpdateLinkedProgramsForTask(t, linksWithErrors, errorMessage, errorTitle),
							_eventHandler.Send(new ComponentErrorDetectedEvent
							{
								SenderPluginUrn = Urn.FromNss(TaskPluginName),
								ComponentUId = taskComponentUId
							}),
							GetTaskPresenter(taskComponentUId)
								.Tap(presenter => presenter.Send(new MarkProgramAsInvalid(linksWithErrors.Select(l => l.ProgramName.Value).Distinct().SingleOrDefault() ?? throw new InvalidOperationException(), errorTitle, errorMessage, Translator.From(t.GetHighPriorityErrorOfProgram(programName).Map(e => e.Error))))),
							GetTaskManagerPresenter(taskUniqueId)
								.Tap(presenter => presenter.Send(new Messages.TaskManagerPresenter.UpdateTaskErrors(taskUniqueId, linksWithErrors.Select(l => new ProgramData(l.ProgramName.Value, errorMessage, errorTitle, l.Order, Translator.From(t.GetHighPriorityErrorOfProgram(programName).Map(e => e.Error)))))))))
						.Ignore(),
				() => throw new InvalidOperationException());
	}

	/// <summary>
	/// Publishes one ProgramLinkBecameInvalidEvent per link, each carrying its own order and an
	/// image taken from that program's highest-priority error.
	/// </summary>
	private Task UpdateLinkedProgramsForTask(TaskAggregate task, FList<ProgramLink> linksWithErrors, string errorMessage, string errorTitle)
	{
		return linksWithErrors.ForEach(link => _eventHandler.Send(new ProgramLinkBecameInvalidEvent
		{
			SenderPluginUrn = Urn.FromNss(TaskPluginName),
			TaskComponentUId = task.ComponentUId,
			ProgramLinkOrder = link.Order,
			ErrorTitle = errorTitle,
			ErrorMessage = errorMessage,
			ProgramName = link.ProgramName.Value,
			Image = Translator.From(task.GetHighPriorityErrorOfProgram(link.ProgramName).Map(e => e.Error))
		}));
	}

	/// <summary>
	/// A missing presenter becomes None, so callers' Tap skips the send instead of failing.
	/// </summary>
	private Task<Option<IAgent>> GetTaskPresenter(Guid taskComponentUId)
	{
		return _taskPresenterManager.Ask<IAgent>(new GetPresenterByComponentUId(taskComponentUId)).AsOption()
			.Match(taskPresenter => Task.FromResult(Some(taskPresenter)), () => Task.FromResult((Option<IAgent>)None));
	}

	/// <summary>
	/// The task-manager component UId is looked up from the task UId first. If no mapping exists,
	/// this throws; if the presenter is missing, it returns None.
	/// </summary>
	private Task<Option<IAgent>> GetTaskManagerPresenter(Guid taskUId)
	{
		return _taskManagerRepository.Ask<Option<Guid>>(new LoadTaskManagerComponentUIdByTaskUId(taskUId)).Match(
			taskManagerComponentUId => _taskManagerPresenterManager.Ask<IAgent>(new GetPresenterByComponentUId(taskManagerComponentUId)).AsOption()
				.Match(taskManagerPresenter => Task.FromResult(Some(taskManagerPresenter)),
					() => Task.FromResult((Option<IAgent>)None)),
			() => throw new InvalidOperationException());
	}
}
