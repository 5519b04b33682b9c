/*
 * Renames a program and then updates every task that links to the old or the new name. RenameBy
 * sends a RenameProgram command with handlers for the not-found and renamed outcomes. After a
 * rename, tasks linked to the old name get a ProgramNotExistError, and tasks linked to the new
 * name have that error removed; both updates run at the same time. Each error added or removed
 * raises a further handler, which reloads the task, refreshes the task and task-manager presenters
 * that exist, and publishes component and program-link events.
 */
using AgentModel.Contract;
using EditorModule.MessageSystem;
using EditorModule.Messages.Events;
using FunctionalProgramming;
using TaskManager.Application.BoundaryObjects;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Commands;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Application.Messages.Repositories;
using TaskManager.Application.Messages.TaskManagerPresenter;
using TaskManager.Application.Messages.TaskPresenter;
using TaskManager.Application.Properties;
using static FunctionalProgramming.Prelude;
using Urn = UniformResourceName.Urn;

namespace TaskManager.Application;

/// <summary>
/// Gives no result values: every outcome reaches the outside only as presenter messages, editor
/// events on _eventHandler, or exceptions sent to _errorHandler.
/// </summary>
internal sealed class RenameProgramService : IRenameProgramService
{
    private readonly IRepositoryAgent<TaskManager.Application.Domain.TaskManager> _taskManagerRepository;
    private readonly IRepositoryAgent<TaskAggregate> _taskRepository;
    private readonly IRepositoryAgent<Domain.Program.Program> _programRepository;
    /// <summary>
    /// The two IReplyAgent fields are told apart only by the InjectAgent attribute on the
    /// constructor parameters. Swapping them would send task messages to the task-manager
    /// presenters.
    /// </summary>
    private readonly IReplyAgent _taskManagerPresenterManager;
    private readonly IReplyAgent _taskPresenterManager;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IEventHandler _eventHandler;
    private readonly IAgent<Exception> _errorHandler;

    public RenameProgramService(
        IRepositoryAgent<TaskAggregate> taskRepository,
        IRepositoryAgent<Domain.Program.Program> programRepository,
        [InjectAgent(InjectingAgentType.TaskPresenterManager)] IReplyAgent taskPresenterManager,
        [InjectAgent(InjectingAgentType.TaskManagerPresenterManager)] IReplyAgent taskManagerPresenterManager,
        IDomainHandlers domainHandlers,
        IRepositoryAgent<TaskManager.Application.Domain.TaskManager> taskManagerRepository,
        IEventHandler eventHandler,
        IAgent<Exception> errorHandler)
    {
        _taskRepository = taskRepository;
        _programRepository = programRepository;
        _taskPresenterManager = taskPresenterManager;
        _taskManagerPresenterManager = taskManagerPresenterManager;
        _domainHandlers = domainHandlers;
        _taskManagerRepository = taskManagerRepository;
        _eventHandler = eventHandler;
        _errorHandler = errorHandler;
    }

    /// <summary>
    /// The returned Task finishes when the program repository has taken the command; the follow-up
    /// work runs in the registered handlers. An unknown old name is not thrown here: it becomes an
    /// InvalidOperationException sent to _errorHandler, with a message built from the
    /// ProgramNotFound resource.
    /// </summary>
    public Task RenameBy(string oldName, string newName) =>
        _programRepository.Send(
            new RenameProgram(
                new ProgramName(oldName),
                new ProgramName(newName),
                _domainHandlers.RegisterHandler<Domain.Program.Events.ProgramNotFound>(
                    ev => _errorHandler.Send(new InvalidOperationException(
                        string.Format(Resources.ProgramNotFound, ev.ProgramName))))
                    .AddHandler<Domain.Program.Events.ProgramRenamed>(Handle, _domainHandlers)));

    /// <summary>
    /// Runs both halves of a rename: tasks that pointed at the old name become broken, and tasks
    /// that already pointed at the new name become fixed. For example, renaming "A" to "B" marks
    /// links to "A" as missing and clears the missing-program error on links to "B".
    /// </summary>
    private Task Handle(Domain.Program.Events.ProgramRenamed programRenamed)
    {
        return Task.WhenAll([
            _taskRepository.Send(new UpdateTasksBySpecification(
            tasks =>
            {
                // The specification limits the batch to tasks with at least one link to the old
                // name, so each task here gets exactly one AddProgramError. Each resulting
                // ProgramErrorAdded goes to HandleProgramErrorAdded.
                tasks.ForEach(task =>
                {
                    task.Execute(new AddProgramError(
                        programRenamed.OldName,
                        new ProgramNotExistError()));
                });
                return Task.CompletedTask;
            },
            new AtLeastOneProgramToTaskBelongingSpecification([programRenamed.OldName]),
            _domainHandlers.RegisterHandler<ProgramErrorAdded>(
                ev => HandleProgramErrorAdded(ev, programRenamed.OldName,
                    string.Format(Resources.ProgramWasRemovedOrRenamed, programRenamed.OldName),
                    Resources.ProgramNotExist)))),
            TryUpdateProgramLinksThatBecomeValid(programRenamed.NewName)
        ]);
    }

    /// <summary>
    /// Handles one task that just gained a program error. The task presenter is marked invalid
    /// straight from the event. The task is then reloaded so that the task-manager errors and link
    /// events use its current links.
    /// </summary>
    private Task HandleProgramErrorAdded(ProgramErrorAdded ev, ProgramName oldName, string errorMessage,
        string errorTitle)
    {
        // Both branches start together. If the task can no longer be loaded, the Match throws
        // InvalidOperationException, so the whole returned Task faults.
        return Task.WhenAll(
            GetTaskPresenter(ev.TaskComponentUId).Tap(presenter =>
                presenter.Send(new MarkProgramAsInvalid(
                    oldName.Value,
                    errorTitle,
                    errorMessage,
                    Translator.From((Option<ProgramError>)ev.Error)))),
            _taskRepository.Ask(new LoadTaskByUniqueId(ev.TaskUniqueId)).AsOption()
                .Match(task => Task.WhenAll([
                        GetTaskManagerPresenter(ev.TaskUniqueId).Tap(presenter =>
                            presenter.Send(new UpdateTaskErrors(ev.TaskUniqueId,
                                task.LinkedPrograms.Choose(link => link.ProgramName == ev.InvalidProgramName
                                    ? Some(link.From(task))
                                    : None)))),
                        UpdateLinkedProgramsThatBecomeInvalidForTask(task, oldName, errorTitle, errorMessage),
                        _eventHandler.Send(new ComponentErrorDetectedEvent
                        {
                            SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                            ComponentUId = ev.TaskComponentUId
                        })
                    ]),
                    () => throw new InvalidOperationException()));
    }

    /// <summary>
    /// Undoes the missing-program error for tasks that already link to the renamed program's new
    /// name. It mirrors the old-name branch but reacts to ProgramErrorRemoved.
    /// </summary>
    private Task TryUpdateProgramLinksThatBecomeValid(ProgramName newProgramName)
    {
        return _taskRepository.Send(new UpdateTasksBySpecification(tasks =>
            {
                tasks.ForEach(t =>
                {
                    // Removes only errors of type ProgramNotExistError for this name. Other kinds
                    // of program errors stay on the task and are handled below through
                    // GetLastError.
                    t.Execute(new RemoveProgramError<ProgramNotExistError>(newProgramName));
                });

                return Task.CompletedTask;
            },
            new AtLeastOneProgramToTaskBelongingSpecification([newProgramName]),
            _domainHandlers.RegisterHandler<ProgramErrorRemoved>(ev =>
                _taskRepository.Ask(new LoadTaskByUniqueId(ev.TaskUniqueId)).AsOption()
                    .Match(task => Task.WhenAll(
                            GetTaskManagerPresenter(ev.TaskUniqueId)
                                .Tap(p =>
                                    p.Send(
                                        new UpdateTaskErrors(task.UniqueId,
                                            task.LinkedPrograms.Choose(link => newProgramName == link.ProgramName
                                                ? Some(link.From(task))
                                                : None))
                                    )),
                            task.GetLastError()
                                .Match(
                                    _ => UpdatePresentersWithLastError(task, newProgramName),
                                    () => Task.WhenAll(
                                        GetTaskPresenter(ev.TaskComponentUId)
                                            .Tap(presenter =>
                                                presenter.Send(
                                                    new RemoveProgramLinkError(newProgramName.Value, Translator.From((Option<ProgramError>)None))
                                                )),
                                        _eventHandler.Send(new ComponentErrorFixedEvent
                                        {
                                            SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                                            ComponentUId = ev.TaskComponentUId
                                        }),
                                        UpdateLinkedProgramsThatBecomeValidForTask(task, newProgramName)))
                        ),
                        () => throw new InvalidOperationException()
                    ))));
    }

    /// <summary>
    /// Reached only when the task still has an error after the removal. It chooses between two
    /// updates: one if this program's link still has a high-priority error, and one if it does not.
    /// </summary>
    private Task UpdatePresentersWithLastError(TaskAggregate task, ProgramName newProgramName)
    {
        return task.GetHighPriorityErrorOfProgram(newProgramName)
            .Match<Task>(
                async _ => await UpdatePresentersWhenProgramLinkHasError(task, newProgramName),
                async () => await UpdatePresentersWhenProgramLinkWithoutError(task, newProgramName));
    }

    private Task UpdatePresentersWhenProgramLinkHasError(TaskAggregate task,
        ProgramName programName)
    {
        // The task is expected to have a link with this name, because it was chosen by a
        // specification on this name. If the link is missing, the call throws
        // InvalidOperationException.
        var programWithError = task.GetProgramLinkByName(programName).GetOrElse(() => throw new InvalidOperationException()).From(task);
        // If the link has no message or title, empty strings are passed on rather than nothing, so
        // the presenter and the link events always receive a string.
        string errorMessage = programWithError.ErrorMessage.GetOrElse(string.Empty);
        string errorTitle = programWithError.ErrorTitle.GetOrElse(string.Empty);
        return Task.WhenAll(
            _eventHandler.Send(new ComponentErrorDetectedEvent
            {
                SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                ComponentUId = task.ComponentUId
            }),
            UpdateLinkedProgramsThatBecomeInvalidForTask(task, programName, errorTitle, errorMessage),
            GetTaskPresenter(task.ComponentUId).Tap(presenter =>
                presenter.Send(new MarkProgramAsInvalid(
                    programName.Value, errorTitle, errorMessage, programWithError.Image))));
    }

    /// <summary>
    /// This link is clean, but the caller only gets here when the task still has some other error.
    /// So the component is still reported with ComponentErrorDetectedEvent, while this link alone
    /// is shown as valid.
    /// </summary>
    private Task UpdatePresentersWhenProgramLinkWithoutError(TaskAggregate task, ProgramName programName)
    {
        return Task.WhenAll(
            _eventHandler.Send(new ComponentErrorDetectedEvent
            {
                SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                ComponentUId = task.ComponentUId
            }),
            UpdateLinkedProgramsThatBecomeValidForTask(task, programName),
            GetTaskPresenter(task.ComponentUId).Tap(presenter =>
                presenter.Send(new RemoveProgramLinkError(programName.Value, Translator.From((Option<ProgramError>)None)))));
    }

    /// <summary>
    /// Publishes one ProgramLinkBecameInvalidEvent for each link whose name matches, keyed by the
    /// link's Order. A task that links the same program twice therefore sends two events. If no
    /// link matches, no event is sent.
    /// </summary>
    private Task UpdateLinkedProgramsThatBecomeInvalidForTask(
        TaskAggregate task,
        ProgramName programName, string errorTitle, string errorMessage)
    {
        return task.LinkedPrograms
            .Where(pl => programName == pl.ProgramName)
            .ForEach(link => _eventHandler.Send(
            new ProgramLinkBecameInvalidEvent
            {
                SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                TaskComponentUId = task.ComponentUId,
                ProgramLinkOrder = link.Order,
                ErrorTitle = errorTitle,
                ErrorMessage = errorMessage,
                ProgramName = programName.Value,
                Image = task.GetHighPriorityErrorOfProgram(programName).Map(e => e.Error).From()
            }));
    }

    /// <summary>
    /// The valid counterpart of the method above: one event for each matching link, with no error
    /// title or message and an image built from an empty error.
    /// </summary>
    private Task UpdateLinkedProgramsThatBecomeValidForTask(TaskAggregate task, ProgramName programName)
    {
        return task.LinkedPrograms
            .Where(pl => programName == pl.ProgramName)
            .ForEach(link => _eventHandler.Send(
                new ProgramLinkBecomeValidEvent
                {
                    SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                    TaskComponentUId = task.ComponentUId,
                    ProgramLinkOrder = link.Order,
                    ProgramName = programName.Value,
                    Image = Translator.From((Option<ProgramError>)None)
                }));
    }

    /// <summary>
    /// Turns a missing presenter into None instead of a failure, so callers using Tap simply skip
    /// the message when the task has no open presenter.
    /// </summary>
    private Task<Option<IAgent>> GetTaskPresenter(Guid taskComponentUId)
    {
        return _taskPresenterManager.Ask<IAgent>(new GetPresenterByComponentUId(taskComponentUId)).AsOption()
            .Match(presenter => Task.FromResult(Some(presenter)),
                () => Task.FromResult<Option<IAgent>>(None));
    }

    /// <summary>
    /// Unlike GetTaskPresenter, this requires the task to belong to a task manager: if no component
    /// id is found it throws InvalidOperationException. Only the missing presenter case returns
    /// None.
    /// </summary>
    private Task<Option<IAgent>> GetTaskManagerPresenter(Guid taskUId)
    {
        return _taskManagerRepository
            .Ask<Option<Guid>>(new LoadTaskManagerComponentUIdByTaskUId(taskUId))
            .Match(taskManagerComponentUId => _taskManagerPresenterManager
                .Ask<IAgent>(new GetPresenterByComponentUId(taskManagerComponentUId))
                .AsOption()
                .Match(presenter => Task.FromResult(Some(presenter)),
                    () => Task.FromResult<Option<IAgent>>(None)),
                () => throw new InvalidOperationException());
    }
}
