/*
 * Verifies a task identified by its component Guid and reports the outcome through domain events
 * and a return channel. Verify first registers three domain event handlers and combines them into
 * one handler. It then updates the task through the task repository, running
 * ValidateProgramExistence with all known program names and then ValidateProgramMultiCall. After
 * that, it updates every task that shares any of the task's programs, flagging programs linked
 * from more than one task. The final step sends TaskVerified through the shared handler, which
 * replies on the return channel, while error events go out to the external event handler.
 */
using System;
using AgentModel;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using System.Linq;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Commands;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages.Repositories;
using UniformResourceName;

namespace TaskManager.Application
{
    using Task = System.Threading.Tasks.Task;
    using static Prelude;

    internal class VerifyTaskService : IVerifyTaskService
    {
        private readonly IRepositoryAgent<TaskAggregate> _taskRepo;
        private readonly IRepositoryAgent<Program> _programRepository;
        private readonly IDomainHandlers _domainHandlers;
        private readonly IEventHandler _eventHandler;

        public VerifyTaskService(
            IRepositoryAgent<TaskAggregate> taskRepo,
            IRepositoryAgent<Program> programRepository,
            IDomainHandlers domainHandlers,
            IEventHandler eventHandler)
        {
            _taskRepo = taskRepo;
            _programRepository = programRepository;
            _domainHandlers = domainHandlers;
            _eventHandler = eventHandler;
        }

        /// <summary>
        /// The combined handler is built before either repository update and is passed to both;
        /// TaskVerified is also sent through it, which is how HandleTaskVerified gets called. An
        /// InvalidOperationException is thrown inside the update if the repository supplies no
        /// task, or if the program repository's reply to LoadAllProgramNames is empty. The task's
        /// distinct linked program names drive both the specification that selects the affected
        /// tasks and the multi-call check applied to them.
        /// </summary>
        public Task Verify(Guid taskComponentUId, IMessageChannel<SuccessfulResult> returnChannel) =>
            _domainHandlers
                .RegisterHandler<ProgramErrorAdded>(Handle)
                .AddHandler<HighPriorityProgramErrorChanged>(Handle, _domainHandlers)
                .AddHandler(HandleTaskVerified(returnChannel), _domainHandlers)
                .AsOption()
                .Tap(handler =>
                    _taskRepo.Send(new UpdateTaskByComponentUId(taskOpt =>
                        taskOpt
                            .OrElse(() => throw new InvalidOperationException())
                            .Tap(task => _programRepository
                                .Ask<FList<ProgramName>>(new LoadAllProgramNames())
                                .AsOption()
                                .OrElse(() => throw new InvalidOperationException())
                                .Tap(programNames => task.Execute(new ValidateProgramExistence(programNames)))
                                .Tap(_ => task.Execute(new ValidateProgramMultiCall())))
                            .Tap(task => GetLinkedProgramNamesOfTask(task.LinkedPrograms)
                                .AsOption()
                                .Tap(programNames =>
                                    _taskRepo.Send(new UpdateTasksBySpecification(
                                        ValidateMultiCallBetweenTasks(programNames, () => handler.Send(new TaskVerified(taskComponentUId))),
                                        new AtLeastOneProgramToTaskBelongingSpecification(programNames),
                                        handler)))),
                        taskComponentUId, handler)));

        /// <summary>
        /// Ignores the event's contents; any TaskVerified that reaches this handler sends the
        /// single SuccessfulResult instance back on the caller's return channel.
        /// </summary>
        private static Func<TaskVerified, Task> HandleTaskVerified(IMessageChannel<SuccessfulResult> returnChannel) =>
            _ => returnChannel.Send(SuccessfulResult.Instance).AsTask();

        /// <summary>
        /// Only the first error counts: with ErrorCount 1, a ComponentErrorDetectedEvent is sent
        /// for the task's component, while with 0, 2 or more, nothing is sent.
        /// </summary>
        private Task Handle(ProgramErrorAdded ev) =>
            Some(ev.ErrorCount)
                .Where(errorCount => errorCount == 1)
                .Tap(_ => _eventHandler.Send(new ComponentErrorDetectedEvent
                {
                    SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                    ComponentUId = ev.TaskComponentUId
                })).Ignore();

        /// <summary>
        /// Sends one ProgramLinkBecameInvalidEvent per link in ProgramLinksWithError. All of them
        /// share the task, program name, title, message and image derived from the single
        /// ProgramLinkError, and they differ only in ProgramLinkOrder.
        /// </summary>
        private Task Handle(HighPriorityProgramErrorChanged ev) =>
            ev.ProgramLinksWithError
                .ForEach(programLink => _eventHandler.Send(new ProgramLinkBecameInvalidEvent
                {
                    SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                    TaskComponentUId = ev.TaskComponentUId,
                    ProgramLinkOrder = programLink.Order,
                    ErrorTitle = Translator.ToErrorTitle(ev.ProgramLinkError),
                    ErrorMessage = Translator.ToErrorMessage(ev.ProgramLinkError.Error),
                    Image = Translator.From(ev.ProgramLinkError.Error),
                    ProgramName = ev.ProgramLinkError.ProgramName.Value
                }));

        /// <summary>
        /// Collapses repeated links to the same program, so links to A, B and A again yield the two
        /// names A and B.
        /// </summary>
        private static FList<ProgramName> GetLinkedProgramNamesOfTask(FList<ProgramLink> taskProgramLinks) =>
            taskProgramLinks
                .DistinctBy(link => link.ProgramName)
                .Select(link => link.ProgramName)
                .ToFList();

        // извлекает все задачи содержащие в себе программу из списка addedProgramNames
        // проверяет наличие более 1 задачи 
        // добавляет "MultiProgramCall" для каждой программы в задачах, которых больше 1
        // посылает запрос для проверки обработки задач
        private static Func<FList<TaskAggregate>, Task> ValidateMultiCallBetweenTasks(FList<ProgramName> addedProgramNames, Func<Task> sendTaskVerified) => tasksByProgramNames =>
        {
            addedProgramNames.ForEach(programName =>
            {
                // Counts, for each program name, the tasks that link it. If program P is linked by
                // tasks T1 and T2, both get AddProgramError(P, MultiProgramCallError); if only T1
                // links it, no error is added. sendTaskVerified runs after the loop whatever was
                // found.
                tasksByProgramNames.Where(task => task.LinkedPrograms.Any(link => link.ProgramName == programName))
                    .AsOption()
                    .Where(tasks => tasks.Count() > 1)
                    .Tap(tasks => tasks.ForEach(task =>
                    {
                        Some(new AddProgramError(programName, new MultiProgramCallError()))
                            .Tap(task.Execute);
                    }));
            });

            return sendTaskVerified();
        };
    }
}
