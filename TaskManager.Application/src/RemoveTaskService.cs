/*
 * Removes a task by its component UId and spreads the effects through message-passing agents.
 * RemoveBy sends the removal to the task repository and the task presenter manager at the same
 * time. The repository message carries a callback that asks the event store to drop the task's
 * stream, plus a handler for TaskRemoved. That handler reports success, removes the task from its
 * task manager, and re-checks multi-program-call errors on other tasks that link the same
 * programs. Each later step is a handler registered through IDomainHandlers and fired by a domain
 * event, not a direct call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;
using EditorModule.Messages.Events;
using FunctionalProgramming;
using TaskManager.Application.BoundaryObjects;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Events;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Commands;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages.Repositories;
using TaskManager.Application.Messages.TaskManagerPresenter;
using TaskManager.Application.Messages.TaskPresenter;
using static FunctionalProgramming.Prelude;
using TaskModel = TaskManager.Application.Domain.Task.TaskAggregate;
using TEvent = EditorModule.MessageSystem.Event;
using static FunctionalProgramming.FListExtensions;
using IEventHandler = EditorModule.MessageSystem.IEventHandler;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Application.Messages;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace TaskManager.Application
{
    internal sealed class RemoveTaskService : IRemoveTaskService
    {
        /// <summary>
        /// The two repository agents hold the task and task-manager aggregates; the two reply
        /// agents find presenters for each, keyed by component UId.
        /// </summary>
        private readonly IRepositoryAgent<TaskModel> _taskRepository;
        private readonly IReplyAgent _taskPresenterManager;
        private readonly IDomainHandlers _domainHandlers;
        private readonly IRepositoryAgent<Domain.TaskManager> _taskManagerRepository;
        private readonly IReplyAgent _taskManagerPresenterManager;
        private readonly IEventHandler _eventHandler;
        private readonly IEventStore _eventStore;

        /// <summary>
        /// Both reply agents share the IReplyAgent type, so only the InjectAgent attributes tell
        /// them apart; swapping them would send presenter messages to the wrong manager.
        /// </summary>
        public RemoveTaskService(
            IRepositoryAgent<TaskModel> taskRepository, 
            [InjectAgent(InjectingAgentType.TaskPresenterManager)] IReplyAgent taskPresenterManager,
            IDomainHandlers domainHandlers,
            IRepositoryAgent<Domain.TaskManager> taskManagerRepository,
            [InjectAgent(InjectingAgentType.TaskManagerPresenterManager)] IReplyAgent taskManagerPresenterManager,
            IEventHandler eventHandler,
            IEventStore eventStore)
        {
            _taskRepository = taskRepository;
            _taskPresenterManager = taskPresenterManager;
            _domainHandlers = domainHandlers;
            _taskManagerRepository = taskManagerRepository;
            _taskManagerPresenterManager = taskManagerPresenterManager;
            _eventHandler = eventHandler;
            _eventStore = eventStore;
        }

        public Task RemoveBy(Guid componentUId, IMessageChannel<SuccessfulResult> resultChannel)
        {
            // The repository removal and the presenter removal run in parallel, and neither waits
            // for the other; the returned task completes when both sends complete.
            return Task.WhenAll(
                _taskRepository.Send(
                    new RemoveTaskByComponentUId(
                        componentUId,
                        task => _eventStore.Send(new RemoveEventStream(task.UniqueId.ToString())),
                        _domainHandlers.RegisterHandler((TaskRemoved ev) => Handle(ev, resultChannel)))),
                _taskPresenterManager.Send(
                    new RemovePresenterByComponentUId(
                        componentUId,
                        None)));
            }

        /// <summary>
        /// The result is sent alongside the follow-up updates, not after them, so a caller can see
        /// success before the task manager and program links are updated.
        /// </summary>
        private Task Handle(TaskRemoved ev, IMessageChannel<SuccessfulResult> resultChannel)
        {
            return Task.WhenAll(
                resultChannel.Send(SuccessfulResult.Instance).AsTask(),
                UpdateTaskManager(ev.TaskUId),
                TryUpdateProgramLinksThatBecomeValid(ev.LinkedPrograms));
        }

        /// <summary>
        /// The ProgramErrorRemoved handler is registered once and shared by every per-link update.
        /// With no linked programs, no update is sent, but the handler is still registered.
        /// </summary>
        private Task TryUpdateProgramLinksThatBecomeValid(FList<ProgramLink> programLinks)
        {
            // A multi-call error is removed only when exactly one task still belongs to the
            // program and links it once. For example, if only task T still links program P, once,
            // T loses its MultiProgramCallError; if two tasks still link P, nothing changes.
            return Some(_domainHandlers.RegisterHandler(
                    (ProgramErrorRemoved stored) => UpdateErrors(stored.TaskComponentUId, stored.ProgramName)))
                .Tap(handler => Task.WhenAll(
                    programLinks
                        .Select(link => _taskRepository.Send(
                            new UpdateTasksBySpecification(
                                tasks => Some(tasks)
                                    .Where(list => list.Count() == 1)
                                    .Map(list => list.ElementAtOrDefault(0))
                                    .Where(task => task.GetProgramLinksCountByProgramName(link.ProgramName) == 1)
                                    .Tap(task => task.Execute(new RemoveProgramError<MultiProgramCallError>(link.ProgramName)))
                                    .Return()
                                    .Ignore(),
                                new AtLeastOneProgramToTaskBelongingSpecification(FList.CreateRange(link.ProgramName)),
                                handler)))))
                .Ignore();
        }

        /// <summary>
        /// Runs once per removed program error. It throws InvalidOperationException if the task
        /// cannot be loaded, or if it has no link with the program name, which is checked while the
        /// UpdateTaskErrors message is built.
        /// </summary>
        private Task UpdateErrors(Guid taskComponentUId, ProgramName programName)
        {
            // Both branches clear the link error on the task presenter and re-check links. They
            // differ only in the component event: detected if GetLastError still returns an error,
            // fixed if it returns none.
            return _taskRepository
                .Ask(
                    new LoadTaskByComponentUId(taskComponentUId))
                .AsOption()
                .Match(
                    task => Task.WhenAll(
                        TryUpdateTaskManagerPresenter(
                            task.UniqueId,
                            new UpdateTaskErrors(
                                task.UniqueId,
                                FList.CreateRange(
                                    Translator.From(
                                        task.GetProgramLinkByName(programName)
                                            .GetOrElse(() => throw new InvalidOperationException()),
                                        task)))),
                        task.GetLastError().Match(
                            _ => Task.WhenAll(
                                _eventHandler.Send(new ComponentErrorDetectedEvent
                                {
                                    SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                                    ComponentUId = task.ComponentUId
                                }),
                                TryUpdateTaskPresenter(task.ComponentUId, new RemoveProgramLinkError(programName.Value, Translator.From((Option<ProgramError>)None))),
                                UpdateLinkedPrograms(task, programName)),
                            () => Task.WhenAll(
                                _eventHandler.Send(new ComponentErrorFixedEvent
                                {
                                    SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                                    ComponentUId = task.ComponentUId
                                }),
                                TryUpdateTaskPresenter(task.ComponentUId, new RemoveProgramLinkError(programName.Value, Translator.From((Option<ProgramError>)None))),
                                UpdateLinkedPrograms(task, programName)))),
                    () => throw new InvalidOperationException());
        }

        /// <summary>
        /// The updater throws if no task manager holds the task; once the updated manager is
        /// stored, the TaskManagerStored handler updates its presenter.
        /// </summary>
        private Task UpdateTaskManager(Guid removedTaskUId)
        {
            return _taskManagerRepository.Send(
                new UpdateTaskManagerByTaskUId(
                    option => option.Match(
                        manager => manager.Execute(new Domain.Task.Commands.RemoveTask(removedTaskUId)),
                        () => throw new InvalidOperationException()),
                    removedTaskUId,
                    _domainHandlers.RegisterHandler((TaskManagerStored ev) => Handle(ev, removedTaskUId))));
        }

        private Task Handle(TaskManagerStored ev, Guid removedTaskUId)
        {
            // If no presenter exists for the stored manager, nothing is sent and the step
            // completes quietly.
            return _taskManagerPresenterManager.Ask<IAgent>(new GetPresenterByComponentUId(ev.ComponentUId)).AsOption()
                .Tap(presenter => presenter.Send(new Messages.TaskManagerPresenter.RemoveTask(removedTaskUId)))
                .Ignore();
        }

        /// <summary>
        /// The error check does not depend on the link, so it is all-or-nothing. For example, a
        /// task linking program P at orders 1 and 3 with no remaining P error raises two events,
        /// with orders 1 and 3; any remaining P error raises none.
        /// </summary>
        private Task UpdateLinkedPrograms(TaskModel task, ProgramName programName)
        {
            return Task.WhenAll(
                task.LinkedPrograms
                    .Choose(link => Some(Unit.Default)
                        .Where(_ => programName == link.ProgramName &&
                                    !task.ProgramLinkErrors.Any(err => programName == err.ProgramName))
                        .Map(_ => _eventHandler.Send(
                            new ProgramLinkBecomeValidEvent
                            {
                                SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                                TaskComponentUId = task.ComponentUId,
                                ProgramLinkOrder = link.Order,
                                ProgramName = programName.Value,
                                Image = Translator.From((Option<ProgramError>)None)
                            }))));
        }

        /// <summary>
        /// A missing task manager for the task throws InvalidOperationException, but a missing
        /// presenter is skipped without error.
        /// </summary>
        private Task TryUpdateTaskManagerPresenter(Guid taskUId, object messageToPresenter)
        {
            return _taskManagerRepository
                .Ask<Option<Guid>>(
                    new LoadTaskManagerComponentUIdByTaskUId(taskUId))
                .Match(
                    taskManagerComponentUId => _taskManagerPresenterManager.Ask<IAgent>(
                                new GetPresenterByComponentUId(taskManagerComponentUId)).AsOption()
                        .Tap(
                            presenter => presenter.Send(messageToPresenter))
                        .Ignore(), 
                    () => throw new InvalidOperationException());
        }

        /// <summary>
        /// If the task has no presenter, the message is dropped and the returned task completes
        /// without sending anything.
        /// </summary>
        private Task TryUpdateTaskPresenter(Guid taskComponentUId, object message)
        {
            return _taskPresenterManager.Ask<IAgent>(new GetPresenterByComponentUId(taskComponentUId)).AsOption()
                .Tap(presenter => presenter.Send(message))
                .Ignore();
        }
    }
}
