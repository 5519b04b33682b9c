/*
 * Opens a task manager in the editor. It loads the manager by component id, then loads each of its
 * task ids from the task repository. Each task becomes a TaskData, carrying the
 * TaskHasProblemsFound message when the task has a last error. Once all loads finish, one
 * AddNewTaskManagerPresenter with every TaskData goes to the presenter manager. An empty result
 * for the manager or any task throws InvalidOperationException.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using FunctionalProgramming;
using Ninject;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Application.Messages.PresenterManagers.BoundaryObjects;
using TaskManager.Application.Messages.Repositories;
using static System.Linq.Enumerable;
using TaskManagerImpl = TaskManager.Application.Domain.TaskManager;

namespace TaskManager.Application;

internal sealed class OpenTaskManagerInEditorService : IOpenTaskManagerService
{
    private readonly IRepositoryAgent<TaskManagerImpl> _taskManagerRepo;
    private readonly IRepositoryAgent<TaskAggregate> _taskRepo;
    private readonly IAgent _presenterManager;

    public OpenTaskManagerInEditorService(
        IRepositoryAgent<TaskManagerImpl> taskManagerRepository,
        IRepositoryAgent<TaskAggregate> taskRepo,
        [InjectAgent(InjectingAgentType.TaskManagerPresenterManager)] IAgent presenterManager)
    {
        _presenterManager = presenterManager;
        _taskRepo = taskRepo;
        _taskManagerRepo = taskManagerRepository;
    }

    public Task Open(Guid componentUId)
    {
        return _taskManagerRepo
           .Ask(new LoadTaskManagerByComponentUId(componentUId))
           .AsOption()
           .Match(taskManager =>
            Task.WhenAll(
                taskManager
                    .GetTaskUIds()
                    .Select(taskId => _taskRepo
                        .Ask(new LoadTaskByUniqueId(taskId))
                        .AsOption()
                        .Match(
                            task =>
                            {
                                // Select is deferred, so Translator.From runs only when the
                                // TaskData consumer enumerates programs, not here.
                                var programs = task.LinkedPrograms.Select(item => Translator.From(item, task));

                                // Only the presence of an error matters. The error value is
                                // discarded and a fixed resource text is shown instead.
                                return task.GetLastError().Match(
                                    _ => TaskData.WithError(
                                        task.UniqueId,
                                        task.Priority.Value.ToString() ?? string.Empty,
                                        task.Name,
                                        programs,
                                        Properties.Resources.TaskHasProblemsFound),
                                    () => TaskData.WithoutErrors(
                                        task.UniqueId,
                                        task.Priority.Value.ToString() ?? string.Empty,
                                        task.Name,
                                        programs));
                            },
                            () => throw new InvalidOperationException()))
                         .Aggregate(FList<Task<TaskData>>.Empty,
                                    (list, task) => list.AddFirst(task)))
                        .Select(tasks => _presenterManager
                            .Send(new AddNewTaskManagerPresenter(
                                taskManager.ComponentUId,
                                tasks.Select(t => t).ToFList())))
                        .Unwrap(),
                         () => throw new InvalidOperationException());
    }
}
