/*
 * Renames a task found by its component id. The task repository applies a callback to the matching
 * task, and that callback issues a Rename command with a new file path. Domain handlers passed
 * with the same update react to the events: TaskRenamed makes the serializer rename the file, and
 * TaskStored refreshes the presenters and sends the rename result to the caller's channel. Any
 * failure inside the callback is reported to that channel as a SystemErrorResult.
 */
using AgentModel;
using AgentModel.Contract;
using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Commands;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Application.Messages.Repositories;
using TaskManager.Application.Messages.Serializer;
using static FunctionalProgramming.Prelude;

namespace TaskManager.Application;

internal sealed class RenameTaskService : BaseAgent, IRenameTaskService
{
    private readonly IAgent<Exception> _errorHandler;
    /// <summary>
    /// Receives RenameFile messages once a task has been renamed in the domain.
    /// </summary>
    private readonly IAgent _serializer;
    private readonly IRepositoryAgent<TaskAggregate> _taskRepository;
    private readonly IRepositoryAgent<Domain.TaskManager> _taskManagerRepository;
    private readonly IReplyAgent _taskPresenterManager;
    private readonly IReplyAgent _taskManagerPresenterManager;
    private readonly IDomainHandlers _domainHandlers;

    public RenameTaskService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        [InjectAgent(InjectingAgentType.Serializer)]IAgent serializer,
        IRepositoryAgent<TaskAggregate> taskRepository,
        [InjectAgent(InjectingAgentType.TaskPresenterManager)]IReplyAgent presenterManager,
        IDomainHandlers domainHandlers,
        IRepositoryAgent<Domain.TaskManager> taskManagerRepository,
        [InjectAgent(InjectingAgentType.TaskManagerPresenterManager)] IReplyAgent taskManagerPresenterManager) 
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _serializer = serializer;
        _taskRepository = taskRepository;
        _taskPresenterManager = presenterManager;
        _domainHandlers = domainHandlers;
        _taskManagerRepository = taskManagerRepository;
        _taskManagerPresenterManager = taskManagerPresenterManager;
    }

    public Task RenameBy(Guid componentUId, string newName, IMessageChannel<RenameComponentResult> returnChannel)
    {
        // The TaskRenamed and TaskStored handlers are chained onto the shared IDomainHandlers and
        // passed with the update message, so events raised while the callback runs reach this
        // request and its return channel.
        return _taskRepository.Send(
            new UpdateTaskByComponentUId(option =>
                {
                    // Any exception in this block is captured instead of leaving the repository
                    // callback, including a missing task (empty option) or a path with no
                    // directory part.
                    var result = TryCatch(() =>
                    {
                        return option.OrElse(() => throw new InvalidOperationException())
                            .Tap(task =>
                            {
                                // The new path keeps the old file's directory and replaces the
                                // name with newName plus the task file extension, and a path for
                                // which GetDirectoryName returns null, such as a root path, throws
                                // here. Only a path shorter than Constants.MaxFileNameLength
                                // reaches Rename; an equal or longer one throws with the combined
                                // resource message.
                                Some(Path.Combine(Path.GetDirectoryName(task.FileName) ?? throw new InvalidOperationException(), newName + Constants.TaskFileExtension))
                                    .Where(newFileName => newFileName.Length < Constants.MaxFileNameLength)
                                    .Match(newFileName => task.Execute(new Rename(newName, newFileName)),
                                        () => throw new InvalidOperationException(Properties.Resources.FilePathIsGreaterThanAllowed + " " + Properties.Resources.TaskWasNotRenamed));
                            });
                    });
                    // Errors reach the caller as SystemErrorResult; a successful rename is
                    // reported later, from HandleTaskStored.
                    return result
                        .MatchError(async ex => await returnChannel.Send(new SystemErrorResult(ex)));
                },
                componentUId,
                _domainHandlers
                    .RegisterHandler<TaskRenamed>(HandleTaskRenamed)
                    .AddHandler<TaskStored>(ev => HandleTaskStored(ev, returnChannel), _domainHandlers)
            )
        );
    }

    /// <summary>
    /// Moves the file on disk from the event's old path to its new path.
    /// </summary>
    private Task HandleTaskRenamed(TaskRenamed ev)
    {
        return _serializer
            .Send(new RenameFile(ev.OldFileName, ev.NewFileName));
    }

    /// <summary>
    /// Runs both presenter updates concurrently; the returned task finishes when both do.
    /// </summary>
    private Task HandleTaskStored(TaskStored ev, IMessageChannel<RenameComponentResult> returnChannel)
        => Task.WhenAll(
            TryUpdateTaskPresenter(ev, returnChannel),
            TryUpdateTaskManagerPresenter(ev.Task.UniqueId, ev.Task.TaskName)
        );

    private Task TryUpdateTaskPresenter(TaskStored arg, IMessageChannel<RenameComponentResult> returnChannel)
    {
        // The caller gets the same RenameComponentResult either way, holding the stored task's
        // single file name and no unsaved changes; only the title update depends on an open
        // presenter for the component.
        return _taskPresenterManager.Ask<IAgent>(new GetPresenterByComponentUId(arg.Task.ComponentUId))
            .AsOption()
            .Match(presenter => Task.WhenAll(
                    presenter.Send(new Messages.TaskPresenter.UpdateTitle(arg.Task.TaskName)),
                    returnChannel.Send(new RenameComponentResult
                    {
                        ComponentUId = arg.Task.ComponentUId,
                        NewName = arg.Task.TaskName,
                        FileNames = [arg.Task.FileName],
                        HasUnsavedChanges = false
                    }).AsTask()
                ),
                () =>
                    returnChannel.Send(new RenameComponentResult
                    {
                        ComponentUId = arg.Task.ComponentUId,
                        NewName = arg.Task.TaskName,
                        FileNames = [arg.Task.FileName],
                        HasUnsavedChanges = false
                    }).AsTask()
            );
    }

    private Task TryUpdateTaskManagerPresenter(Guid taskId, string newTitle)
    {
        // A task with no owning task manager throws, while an owning manager with no open
        // presenter simply completes.
        return _taskManagerRepository.Ask(new LoadTaskManagerByTaskUId(taskId))
            .AsOption()
            .Match(taskManager => _taskManagerPresenterManager.Ask<IAgent>(new GetPresenterByComponentUId(taskManager.ComponentUId))
                    .AsOption()
                    .Match(
                        presenter => presenter.Send(new Messages.TaskManagerPresenter.UpdateTaskName(newTitle, taskId)),
                        () => Task.CompletedTask
                    ),
                () => throw new InvalidOperationException()
            );
    }
}
