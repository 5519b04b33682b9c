/*
 * Changes one parameter of a task and refreshes the views that show it. Each public method sends
 * an update to the task repository, looking the task up by the given id as a component id. The
 * update callback executes the matching domain command and throws InvalidOperationException when
 * no task is found. The handler registered for the resulting event tells the caller's presenter to
 * update its title. A priority change also pushes the new priority to the presenter of the task
 * manager that holds the task.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Application.Messages.Repositories;
using TaskManager.Application.Messages.TaskManagerPresenter;
using TaskManager.Application.Messages.TaskPresenter;

namespace TaskManager.Application
{
    internal sealed class ChangeTaskParameterService : IChangeTaskParameterService
    {
        private readonly IRepositoryAgent<Domain.TaskManager> _taskManagerRepository;
        private readonly IRepositoryAgent<Domain.Task.TaskAggregate> _taskRepository;
        private readonly IReplyAgent _taskManagerPresenterManager;
        private readonly IDomainHandlers _domainHandlers;
        public ChangeTaskParameterService(
            IRepositoryAgent<Domain.TaskManager> taskManagerRepository,
            IRepositoryAgent<Domain.Task.TaskAggregate> taskRepository,
            [InjectAgent(InjectingAgentType.TaskManagerPresenterManager)] IReplyAgent taskManagerPresenterManager,
            IDomainHandlers domainHandlers)
        {
            _taskManagerRepository = taskManagerRepository;
            _taskRepository = taskRepository;
            _taskManagerPresenterManager = taskManagerPresenterManager;
            _domainHandlers = domainHandlers;
        }

        public Task ChangeTaskPeriod(string period, System.Guid taskUId, IAgent presenter)
            => _taskRepository.Send(new UpdateTaskByComponentUId(
                option => option.Match(
                    task => task.Execute(new Domain.Task.Commands.ChangeTaskPeriod(period)),
                    () => throw new InvalidOperationException()),
                taskUId,
                _domainHandlers.RegisterHandler<TaskPeriodChanged>(_ => presenter.Send(new UpdateTitle()))));

        /// <summary>
        /// Only the priority change affects another view, so its handler also updates the owning
        /// task manager's presenter alongside the title. The string sent there is the raw priority
        /// argument, for example "5", not a value read back from the task.
        /// </summary>
        public Task ChangeTaskPriority(string priority, System.Guid taskUId, IAgent presenter)
            => _taskRepository.Send(new UpdateTaskByComponentUId(
                option => option.Match(
                    task => task.Execute(new Domain.Task.Commands.ChangeTaskPriority(priority)),
                    () => throw new InvalidOperationException()),
                taskUId,
                _domainHandlers.RegisterHandler<TaskPriorityChanged>(ev => Task.WhenAll(
                    presenter.Send(new UpdateTitle()),
                    TryUpdateTaskManagerPresenter(ev.TaskUId, priority)))));

        public Task ChangeTaskRunCount(string runCount, System.Guid taskUId, IAgent presenter)
            => _taskRepository.Send(new UpdateTaskByComponentUId(
                option => option.Match(
                    task => task.Execute(new Domain.Task.Commands.ChangeTaskRunCount(runCount)),
                    () => throw new InvalidOperationException()),
                taskUId,
                _domainHandlers.RegisterHandler<TaskRunCountChanged>(_ => presenter.Send(new UpdateTitle()))));

        /// <summary>
        /// Switching the limiter waits on the same TaskRunCountChanged event as a run-count change,
        /// so both only refresh the title.
        /// </summary>
        public Task SwitchRunCountLimiter(bool isEnabled, System.Guid taskUId, IAgent presenter)
            => _taskRepository.Send(new UpdateTaskByComponentUId(
                option => option.Match(
                    task => task.Execute(new Domain.Task.Commands.SwitchRunCountLimiter(isEnabled)),
                    () => throw new InvalidOperationException()),
                taskUId,
                _domainHandlers.RegisterHandler<TaskRunCountChanged>(_ => presenter.Send(new UpdateTitle()))));

        /// <summary>
        /// Finds which task manager holds the task, using the task UId from the event. If no
        /// manager holds it, InvalidOperationException is thrown. If the manager has no presenter,
        /// nothing is sent and the task completes.
        /// </summary>
        private Task TryUpdateTaskManagerPresenter(System.Guid taskUId, string newPriority)
            => _taskManagerRepository.Ask<Option<System.Guid>>(new LoadTaskManagerComponentUIdByTaskUId(taskUId))
                .Match(
                    taskManagerComponentUId => _taskManagerPresenterManager.Ask<IAgent>(new GetPresenterByComponentUId(taskManagerComponentUId))
                        .AsOption()
                        .Match(
                            presenter => presenter.Send(new UpdateTaskPriority(taskUId, newPriority)),
                            () => Task.CompletedTask),
                    () => throw new InvalidOperationException());
    }
}
