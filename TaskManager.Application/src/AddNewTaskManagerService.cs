/*
 * Creates a task manager with no tasks for a given component. It answers the component creation
 * request only after the repository reports the task manager stored. The reply goes back on the
 * caller's channel and holds the component id and an empty list of file names.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages;
using EditorModule.MessageSystem;
using AgentModel;
using TaskManager.Application.Domain.Events;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages.Repositories;

namespace TaskManager.Application;

/// <summary>
/// Holds no state of its own besides the repository and the handler registry.
/// </summary>
internal sealed class AddNewTaskManagerService : IAddNewTaskManagerService
{
    private readonly IRepositoryAgent<TaskManager.Application.Domain.TaskManager> _taskManagerRepo;
    private readonly IDomainHandlers _domainHandlers;

    public AddNewTaskManagerService(IRepositoryAgent<TaskManager.Application.Domain.TaskManager> taskManagerRepository, IDomainHandlers domainHandlers)
    {
        _domainHandlers = domainHandlers;
        _taskManagerRepo = taskManagerRepository;
    }

    /// <summary>
    /// Awaiting this covers sending the create command; `returnChannel` is written later, from the
    /// stored handler.
    /// </summary>
    public async Task AddNew(Guid componentUId, IMessageChannel<CreateComponentResult> returnChannel)
    {
        // The task manager gets a fresh id of its own, separate from `componentUId`, and starts
        // with an empty task list.
        var taskManager = new TaskManager.Application.Domain.TaskManager(Guid.NewGuid(), componentUId, Array.Empty<Guid>());

        // The handler is registered together with the command, so the reply cannot go out before
        // the store is confirmed.
        await _taskManagerRepo.Send(new CreateTaskManager(taskManager, _domainHandlers.RegisterHandler<TaskManagerStored>(async arg =>
                                                                   {
                                                                       // The reply echoes `componentUId` as the component's
                                                                       // unique id and lists no files, since a new task
                                                                       // manager has no file of its own yet.
                                                                       await returnChannel.Send(new CreateComponentResult
                                                                        {
                                                                            Component =
                                                                                new ProjectComponent
                                                                                {
                                                                                    UniqueId = componentUId
                                                                                },
                                                                            FileNames =
                                                                                ImmutableArray.Create<string>(Array
                                                                                    .Empty<string>())
                                                                        });
                                                                   })));
    }
}
