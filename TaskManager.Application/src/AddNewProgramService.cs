/*
 * Registers a newly named program and then clears the "program does not exist" error from every
 * task that links to it. Each step runs inside a handler registered with the command that starts
 * it, so it runs only after the repository reports the store. `Add` stores the program. The
 * `ProgramStored` handler updates the matching tasks. For each task whose error removal is stored,
 * the task manager and task presenters are refreshed and link valid or invalid events are
 * published. A transactional handler on the same event announces the component fixed when no error
 * is left on the task.
 */
using AgentModel;
using AgentModel.Contract;
using EditorModule.Messages;
using EditorModule.Messages.Events;
using TaskManager.Application.BoundaryObjects;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Program.Events;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Commands;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages;
using TaskManager.Application.Messages.Repositories;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using UniformResourceName;
using Task = System.Threading.Tasks.Task;
using PresenterCommands = TaskManager.Application.Messages.PresenterManagers;

namespace TaskManager.Application;

/// <summary>
/// Shares no mutable state of its own; all task, program and presenter data is reached through the
/// injected agents.
/// </summary>
internal class AddNewProgramService : IAddNewProgramService
{
    /// <summary>
    /// The returned task covers sending the create command only; the task updates happen later,
    /// when the program-stored handler runs.
    /// </summary>
    public Task Add(Guid componentUId, string programName)
    {
        // The handler is registered before the program is stored and closes over `name`, so the
        // follow-up step filters tasks by the same program name that was created.
        return Prelude.Some(new ProgramName(programName))
                      .Tap(name => _programRepository.Send(new CreateProgram(program: new Domain.Program.Program(name), _domainHandlers.RegisterHandler<ProgramStored>(ev => HandleProgramStored(ev, name)))));
    }

    /// <summary>
    /// Runs once the new program is stored and removes the missing-program error from the tasks
    /// that reference it.
    /// </summary>
    private Task HandleProgramStored(ProgramStored ev, ProgramName programName)
    {
        // The specification limits the update to tasks with at least one link to `programName`;
        // tasks without such a link are left untouched.
        return _taskRepository.Send(new UpdateTasksBySpecification(tasks =>
                                                                   {
                                                                       // Each matching task removes only errors of type
                                                                       // `ProgramNotExistError` for this program; other
                                                                       // error kinds on its links stay.
                                                                       tasks.ForEach(task => task.Execute(new RemoveProgramError<ProgramNotExistError>(ev.ProgramName)));
                                                                       // The removal is done in place on the loaded
                                                                       // aggregates, so nothing is awaited and a completed
                                                                       // task is handed back to the repository.
                                                                       return Task.CompletedTask;
                                                                   },
                                        specification: new AtLeastOneProgramToTaskBelongingSpecification([programName]),
                                        _domainHandlers.RegisterHandler<ProgramErrorRemoved>(stored => HandleTaskStored(stored, programName)).AddTransactionalHandler(HandleAsTransactional,
                                            _domainHandlers)));
    }

    /// <summary>
    /// Runs as the transactional handler for each `ProgramErrorRemoved` event and tells listeners
    /// when the task has no error left at all.
    /// </summary>
    private Task HandleAsTransactional(ProgramErrorRemoved ev)
    {
        // Wrapped so that a missing last error takes the `None` branch below.
        Option<ProgramLinkError> lastError = ev.LastError.AsOption();

        // If any error remains on the task nothing is sent; only when the removal left the task
        // error-free is a `ComponentErrorFixedEvent` raised for the task's component.
        return lastError.Match(_ => Task.CompletedTask,
            () => _eventHandler.Send(new ComponentErrorFixedEvent
            {
                SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                ComponentUId = ev.TaskComponentUId
            }));
    }

    /// <summary>
    /// Reloads the task named by the event and pushes its new error state to the presenters and to
    /// event listeners.
    /// </summary>
    private Task HandleTaskStored(ProgramErrorRemoved ev, ProgramName programName)
    {
        // A task that cannot be loaded here ends in `InvalidOperationException`. A task that still
        // has some error is handed to `UpdateErrors`. With no error left, both presenters are
        // cleared and valid events are published for the program's links.
        return _taskRepository.Ask(new LoadTaskByUniqueId(ev.TaskUniqueId))
                              .AsOption()
                              .Match(task => task.GetLastError()
                                                 .Match(_ => UpdateErrors(task, programName),
                                                     () => Task.WhenAll(GetTaskManagerPresenter(ev.TaskUniqueId)
                                                                           .Tap(presenter => presenter.Send(
                                                                                    new TaskManagerPresenter.UpdateTaskErrors(task.UniqueId,
                                                                                        task.LinkedPrograms.Choose(link => programName == link.ProgramName
                                                                                                                               ? Prelude.Some(Translator.From(link, task))
                                                                                                                               : Prelude.None)))),
                                                         GetTaskPresenter(ev.TaskComponentUId)
                                                             .Tap(presenter => presenter.Send(new TaskPresenter.RemoveProgramLinkError(programName.Value,
                                                                 Translator.From((Option<ProgramError>)Prelude.None)))),
                                                         UpdateProgramsThatBecomeValidForTask(task, programName))),
                                  () => throw new InvalidOperationException());
    }

    /// <summary>
    /// Refreshes the task manager presenter. It then checks whether this program still has a
    /// high-priority error on the task. If so, the program's links are marked invalid with its
    /// title, message and image. If not, they are marked valid.
    /// </summary>
    private Task UpdateErrors(TaskAggregate task, ProgramName programName)
    {
        // The task manager presenter receives only links whose program name equals `programName`,
        // each translated together with the task. Nothing is sent when no presenter is found.
        return Task.WhenAll(GetTaskManagerPresenter(task.UniqueId)
                               .Tap(presenter => presenter.Send(new TaskManagerPresenter.UpdateTaskErrors(task.UniqueId,
                                       task.LinkedPrograms.Choose(link => programName == link.ProgramName ? Prelude.Some(Translator.From(link, task)) : Prelude.None)))),
            task.GetHighPriorityErrorOfProgram(programName)
                .Match(_ =>
                       {
                           // A high-priority error for the program implies a link with that name
                           // exists, so a missing link is treated as broken state and throws.
                           var programWithError = Translator.From(task.GetProgramLinkByName(programName).GetOrElse(() => throw new InvalidOperationException()), task);
                           // The translated link is expected to carry both message and title
                           // whenever it has an error; either one missing throws.
                           var errorMessage = programWithError.ErrorMessage.GetOrElse(() => throw new InvalidOperationException());
                           var errorTitle = programWithError.ErrorTitle.GetOrElse(() => throw new InvalidOperationException());

                           // The invalid events and the task presenter update are started together
                           // and awaited as one task.
                           return Task.WhenAll(UpdateProgramsThatBecomeInvalidForTask(task, programName, errorTitle, errorMessage),
                               GetTaskPresenter(task.ComponentUId)
                                   .Tap(presenter => presenter.Send(
                                            new TaskPresenter.MarkProgramAsInvalid(programName.Value, errorTitle, errorMessage, programWithError.Image))));
                       },
                    () => Task.WhenAll(UpdateProgramsThatBecomeValidForTask(task, programName),
                        GetTaskPresenter(task.ComponentUId)
                            .Tap(presenter => presenter.Send(
                                     new TaskPresenter.RemoveProgramLinkError(programName.Value, Translator.From((Option<ProgramError>)Prelude.None)))))));
    }

    /// <summary>
    /// Publishes one `ProgramLinkBecameInvalidEvent` per link to the program. For example, if links
    /// with order 0 and 2 both name it, two events go out, with `ProgramLinkOrder` 0 and 2.
    /// </summary>
    private Task UpdateProgramsThatBecomeInvalidForTask(TaskAggregate task, ProgramName programName, string errorTitle, string errorMessage)
    {
        // Several links may name the same program, so every match is reported rather than just the
        // first.
        return task.LinkedPrograms.Where(pl => programName == pl.ProgramName)
                   .ForEach(link =>
                            {
                                // The image is taken from the program's current high-priority
                                // error, so every event for this program carries the same image.
                                return _eventHandler.Send(new ProgramLinkBecameInvalidEvent
                                {
                                    SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                                    TaskComponentUId = task.ComponentUId,
                                    ProgramLinkOrder = link.Order,
                                    ErrorTitle = errorTitle,
                                    ErrorMessage = errorMessage,
                                    ProgramName = programName.Value,
                                    Image = Translator.From(task.GetHighPriorityErrorOfProgram(programName)
                                                               .Map(e => e.Error))
                                });
                            });
    }

    /// <summary>
    /// The valid counterpart of the method above. It sends one `ProgramLinkBecomeValidEvent` per
    /// link naming the program, with an image translated from no error.
    /// </summary>
    private Task UpdateProgramsThatBecomeValidForTask(TaskAggregate task, ProgramName programName)
    {
        // Matching is by program name, as in the invalid case, so the two methods report the same
        // set of links.
        return task.LinkedPrograms.Where(pl => programName == pl.ProgramName)
                   .ForEach(link => _eventHandler.Send(new ProgramLinkBecomeValidEvent
                                       {
                                           SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                                           TaskComponentUId = task.ComponentUId,
                                           ProgramLinkOrder = link.Order,
                                           ProgramName = programName.Value,
                                           Image = Translator.From((Option<ProgramError>)Prelude.None)
                                       }));
    }

    /// <summary>
    /// Looks up the presenter of a task by its component id and turns the reply into an option.
    /// </summary>
    private Task<Option<IAgent>> GetTaskPresenter(Guid taskComponentUId)
    {
        // A reply that `AsOption` turns into `None` yields `None` instead of an exception, so
        // callers simply skip the presenter update.
        return _taskPresenterManager.Ask<IAgent>(new PresenterCommands.GetPresenterByComponentUId(taskComponentUId))
                                    .AsOption()
                                    .Match(presenter => Task.FromResult(Prelude.Some(presenter)),
                                        () => Task.FromResult<Option<IAgent>>(Prelude.None));
    }

    /// <summary>
    /// Finds the task manager that owns the task, then asks for the presenter of that task
    /// manager's component.
    /// </summary>
    private Task<Option<IAgent>> GetTaskManagerPresenter(Guid taskUId)
    {
        // `Bind` runs the presenter lookup only when the repository returns a component id; with
        // `None` the result stays empty.
        return _taskManagerRepository.Ask<Option<Guid>>(new LoadTaskManagerComponentUIdByTaskUId(taskUId))
                                     .Bind(taskManagerComponentUId => _taskManagerPresenterManager.Ask<IAgent>(
                                                  new PresenterCommands.GetPresenterByComponentUId(taskManagerComponentUId))
                                              .AsOption()
                                              .Match(presenter => Task.FromResult(Prelude.Some(presenter)),
                                                  () => Task.FromResult<Option<IAgent>>(Prelude.None)));
    }

    private readonly IRepositoryAgent<Domain.TaskManager> _taskManagerRepository;
    private readonly IRepositoryAgent<TaskAggregate> _taskRepository;
    private readonly IRepositoryAgent<Domain.Program.Program> _programRepository;
    /// <summary>
    /// Two reply agents are told apart only by their `InjectAgent` attribute, which chooses the
    /// task manager presenter manager or the task presenter manager.
    /// </summary>
    private readonly IReplyAgent _taskManagerPresenterManager;
    private readonly IReplyAgent _taskPresenterManager;
    /// <summary>
    /// Used to register the one-shot handlers that chain each stored event to the next step.
    /// </summary>
    private readonly IDomainHandlers _domainHandlers;
    private readonly IEventHandler _eventHandler;

    /// <summary>
    /// The two `IReplyAgent` parameters have the same type, so their order in the constructor
    /// matters less than the attribute on each.
    /// </summary>
    public AddNewProgramService(IRepositoryAgent<TaskAggregate> taskRepository, IRepositoryAgent<Domain.Program.Program> programRepository,
        [InjectAgent(InjectingAgentType.TaskPresenterManager)] IReplyAgent taskPresenterManager,
        [InjectAgent(InjectingAgentType.TaskManagerPresenterManager)] IReplyAgent taskManagerPresenterManager, IDomainHandlers domainHandlers,
        IRepositoryAgent<Domain.TaskManager> taskManagerRepository, IEventHandler eventHandler)
    {
        _eventHandler = eventHandler;
        _domainHandlers = domainHandlers;
        _taskRepository = taskRepository;
        _programRepository = programRepository;
        _taskPresenterManager = taskPresenterManager;
        _taskManagerRepository = taskManagerRepository;
        _taskManagerPresenterManager = taskManagerPresenterManager;
    }
}
