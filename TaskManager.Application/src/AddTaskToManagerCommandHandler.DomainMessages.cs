/*
 * Adds an existing task to a task manager. It first loads the task by its component id, then asks
 * the task-manager repository to run an AddTask command on the manager with the given component
 * id. That command receives the task's aggregate UniqueId, not its component id. When the manager
 * is stored, the registered handler updates the manager's presenter, if one is found, and confirms
 * success on the return channel at the same time.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Events;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Application.Messages.Repositories;
using TaskManager.Application.Messages.TaskManagerPresenter;
using Task = System.Threading.Tasks.Task;

namespace TaskManager.Application
{
    internal sealed class AddTaskToManagerService : IAddTaskToManagerService
    {
        private readonly IRepositoryAgent<Domain.TaskManager> _taskManagerRepo;
        private readonly IRepositoryAgent<Domain.Task.TaskAggregate> _taskRepo;
        private readonly IReplyAgent _presenterManager;
        private readonly IDomainHandlers _domainHandlers;

        public AddTaskToManagerService(
            IRepositoryAgent<Domain.TaskManager> taskManagerRepository,
            IRepositoryAgent<Domain.Task.TaskAggregate> taskRepo,
            [InjectAgent(InjectingAgentType.TaskManagerPresenterManager)] IReplyAgent presenterManager,
            IDomainHandlers domainHandlers)
        {
            _taskRepo = taskRepo;
            _domainHandlers = domainHandlers;
            _taskManagerRepo = taskManagerRepository;
            _presenterManager = presenterManager;
        }

        public Task AddTask(System.Guid taskComponentUId, System.Guid taskManagerComponentUId, IMessageChannel<SuccessfulResult> returnChannel)
        {
            // Local helper that captures the loaded aggregate's id, priority and name for the
            // TaskManagerStored handler. A missing task manager throws inside the update callback.
            Task AddTask(Domain.Task.TaskAggregate t)
                => _taskManagerRepo.Send(new UpdateTaskManagerByComponentUId(
                    option => option.Match(
                        taskManager => taskManager.Execute(new Domain.Task.Commands.AddTask(t.UniqueId)),
                        () => throw new InvalidOperationException()),
                    taskManagerComponentUId,
                    _domainHandlers.RegisterHandler<TaskManagerStored>(c => Task.WhenAll(
                        HandleTaskManagerStored(c, t.UniqueId, t.Priority.Value.ToString(), t.Name),
                        returnChannel.Send(SuccessfulResult.Instance).AsTask()))));

            // A task that cannot be loaded for the given component id throws
            // InvalidOperationException before the manager is touched.
            return _taskRepo.Ask<Domain.Task.TaskAggregate>(new LoadTaskByComponentUId(taskComponentUId))
                .AsOption()
                .Match(
                    AddTask,
                    () => throw new InvalidOperationException());
        }

        /// <summary>
        /// Looks up the presenter by the stored manager's component id. When none is returned, the
        /// presenter update is skipped and this task simply completes.
        /// </summary>
        private Task HandleTaskManagerStored(
            TaskManagerStored c,
            System.Guid taskUId,
            string taskPriority,
            string taskName)
            => _presenterManager.Ask<IAgent>(new GetPresenterByComponentUId(c.ComponentUId))
                .AsOption()
                .Match(presenter => presenter.Send(new AddTask(taskUId, taskPriority, taskName)), () => Task.CompletedTask);
    }
}
