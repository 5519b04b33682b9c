/*
 * Removes a program by name and spreads the effect to the tasks that use it, through a chain of
 * handlers registered with the domain handlers. RemoveBy asks the program repository to remove the
 * program, and its ProgramRemoved handler asks the task repository to add a ProgramNotExistError
 * to each task that refers to that program name. Each resulting ProgramErrorAdded event is fanned
 * out by Handle to four concurrent updates: the task presenter, the task manager presenter, a
 * component error event and one invalid-link event per matching program link.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using EditorModule.MessageSystem;
using EditorModule.Messages.Events;
using FunctionalProgramming;
using TaskManager.Application.BoundaryObjects;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Program.Events;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Commands;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Application.Messages.Repositories;
using TaskManager.Application.Messages.TaskManagerPresenter;
using TaskManager.Application.Messages.TaskPresenter;
using UniformResourceName;
using static System.Threading.Tasks.Task;
using Program = TaskManager.Application.Domain.Program.Program;
using TM = TaskManager.Application.Properties.Resources;

namespace TaskManager.Application;

internal sealed class RemoveProgramService : IRemoveProgramService
{
    private readonly IRepositoryAgent<Domain.TaskManager> _taskManagerRepository;
    private readonly IRepositoryAgent<TaskAggregate> _taskRepository;
    private readonly IRepositoryAgent<Program> _programRepository;
    /// <summary>
    /// The two presenter managers share a type, so the InjectAgent attributes in the constructor
    /// decide which agent fills which field.
    /// </summary>
    private readonly IReplyAgent _taskManagerPresenterManager;
    private readonly IReplyAgent _taskPresenterManager;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IEventHandler _eventHandler;

    public RemoveProgramService(IRepositoryAgent<TaskAggregate> taskRepository,
                                IRepositoryAgent<Program> programRepository,
                                [InjectAgent(InjectingAgentType.TaskPresenterManager)]
                                IReplyAgent taskPresenterManager,
                                [InjectAgent(InjectingAgentType.TaskManagerPresenterManager)]
                                IReplyAgent taskManagerPresenterManager,
                                IDomainHandlers domainHandlers,
                                IRepositoryAgent<Domain.TaskManager> taskManagerRepository,
                                IEventHandler eventHandler)
    {
        _eventHandler = eventHandler;
        _domainHandlers = domainHandlers;
        _taskRepository = taskRepository;
        _programRepository = programRepository;
        _taskPresenterManager = taskPresenterManager;
        _taskManagerRepository = taskManagerRepository;
        _taskManagerPresenterManager = taskManagerPresenterManager;
    }

    /// <summary>
    /// The returned task comes from the send to the program repository; everything after the
    /// removal runs in the ProgramRemoved handler registered here.
    /// </summary>
    public System.Threading.Tasks.Task RemoveBy(string programName)
    {
        return _programRepository.Send(new RemoveProgramByName(new ProgramName(programName), _domainHandlers.RegisterHandler<ProgramRemoved>(HandleProgramStored)));
    }

    /// <summary>
    /// Handles ProgramRemoved by selecting tasks through a specification built from a one-element
    /// list holding only the removed name.
    /// </summary>
    private System.Threading.Tasks.Task HandleProgramStored(ProgramRemoved ev)
    {
        return _taskRepository.Send(
            new UpdateTasksBySpecification(tasks =>
            {
                tasks.ForEach(task =>
                {
                    // Each selected task records the error itself, and the ProgramErrorAdded
                    // handler registered below reacts to each error that is added.
                    task.Execute(new AddProgramError(ev.Name, new ProgramNotExistError()));
                });

                // The update delegate does no asynchronous work, so it returns an already
                // completed task.
                return CompletedTask;
            }, new AtLeastOneProgramToTaskBelongingSpecification(FList.CreateRange(ev.Name))
                , _domainHandlers.RegisterHandler<ProgramErrorAdded>(added => Handle(
                      added,
                      string.Format(TM.ProgramWasRemovedOrRenamed, added.InvalidProgramName),
                      TM.ProgramNotExist))));
    }

    /// <summary>
    /// Runs the four follow-up updates concurrently and completes when all of them finish; a
    /// failure in any one of them faults the returned task. The message is built from the
    /// ProgramWasRemovedOrRenamed resource with the invalid program name.
    /// </summary>
    private System.Threading.Tasks.Task Handle(
        ProgramErrorAdded ev, string errorMessage, string errorTitle) => WhenAll(
        TryUpdateTaskPresenter(ev.TaskComponentUId, ev.InvalidProgramName, errorMessage, errorTitle, ev.Error),
        TryUpdateTaskManagerPresenter(ev.TaskUniqueId, ev.InvalidProgramName),
        _eventHandler.Send(new ComponentErrorDetectedEvent { SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName), ComponentUId = ev.TaskComponentUId }),
        UpdateLinkedProgramsForTask(ev.TaskComponentUId, ev.InvalidProgramName, errorMessage, errorTitle));

    /// <summary>
    /// Loads the task by component id and throws InvalidOperationException if it is missing. A task
    /// may link the same program more than once, so one ProgramLinkBecameInvalidEvent is sent per
    /// matching link, carrying that link's Order. Its Image comes from the task's highest-priority
    /// error for that program.
    /// </summary>
    private System.Threading.Tasks.Task UpdateLinkedProgramsForTask(
        Guid taskComponentUId,
        ProgramName programName,
        string errorMessage,
        string errorTitle) =>
        _taskRepository
            .Ask(
                new LoadTaskByComponentUId(taskComponentUId))
            .AsOption()
            .Match(
                task => task.LinkedPrograms.Where(pl => programName == pl.ProgramName)
                    .ForEach(link => _eventHandler.Send(
                        new ProgramLinkBecameInvalidEvent
                        {
                            SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                            TaskComponentUId = taskComponentUId,
                            ProgramLinkOrder = link.Order,
                            ErrorTitle = errorTitle,
                            ErrorMessage = errorMessage,
                            ProgramName = programName.Value,
                            Image = Translator.From(task.GetHighPriorityErrorOfProgram(programName).Map(e => e.Error))
                        })),
                () => throw new InvalidOperationException()
            );


    /// <summary>
    /// The task presenter may not exist, and in that case nothing is sent. Ignore discards the
    /// option's value so that only the completion is returned.
    /// </summary>
    private System.Threading.Tasks.Task TryUpdateTaskPresenter(
        Guid taskUId,
        ProgramName invalidProgramName,
        string errorMessage,
        string errorTitle,
        ProgramError e) =>
        _taskPresenterManager.Ask<IAgent>(
            new GetPresenterByComponentUId(taskUId))
            .AsOption().Tap(presenter => presenter.Send(new MarkProgramAsInvalid(
                invalidProgramName.Value,
                errorTitle,
                errorMessage,
                Translator.From(e)))).Ignore();

    /// <summary>
    /// Finds the task manager component that owns the task and throws if there is none. A missing
    /// presenter is skipped, but a missing task throws. Choose keeps only the links whose program
    /// name matches, so a task linking programs A, B and A, with A removed, sends UpdateTaskErrors
    /// with two ProgramData entries.
    /// </summary>
    private System.Threading.Tasks.Task TryUpdateTaskManagerPresenter(
        Guid taskUId,
        ProgramName invalidProgramName)
        => _taskManagerRepository
            .Ask<Option<Guid>>(
                new LoadTaskManagerComponentUIdByTaskUId(taskUId))
            .Match(
                taskManagerComponentUId => _taskManagerPresenterManager.Ask<IAgent>(
                        new GetPresenterByComponentUId(taskManagerComponentUId))
                    .AsOption().Tap(presenter => _taskRepository.Ask<TaskAggregate>(
                                new LoadTaskByUniqueId(taskUId))
                            .AsOption()
                            .Match(task =>
                                    presenter.Send(new UpdateTaskErrors(taskUId, task.LinkedPrograms.Choose(link =>
                                        link.ProgramName == invalidProgramName
                                            ? Prelude.Some(Translator.From(link, task))
                                            : (Option<ProgramData>)Prelude.None))),
                                () => throw new InvalidOperationException()))
                    .Ignore(),
                () => throw new InvalidOperationException());
}
