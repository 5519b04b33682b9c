/*
 * Agent that shows a task in the editor. OpenByComponentUId loads the task by component id and
 * asks the task presenter manager for a presenter filled with the task's fields, giving itself as
 * the reply target. When TaskPresenterCreated comes back, the task is reloaded and snapshotted. If
 * the serializer reports that snapshot as already saved, the presenter is told MarkAsSaved. In
 * both paths an empty load result throws InvalidOperationException.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using Ninject;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Application.Messages.Repositories;
using TaskManager.Application.Messages.Serializer;
using TaskManager.Application.Messages.TaskPresenter;

namespace TaskManager.Application;

internal sealed class OpenTaskInEditorService : BaseAgent, IOpenTaskInEditorService
{
    private readonly IRepositoryAgent<TaskAggregate> _taskRepo;
    private readonly IAgent _presenterManager;
    private readonly IReplyAgent _serializer;

    public OpenTaskInEditorService(IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<TaskAggregate> taskRepo,
        [InjectAgent(InjectingAgentType.TaskPresenterManager)] IAgent presenterManager,
        [InjectAgent(InjectingAgentType.Serializer)] IReplyAgent serializer) :
            base(errorHandler, logAgent)
    {
        _taskRepo = taskRepo;
        _presenterManager = presenterManager;
        _serializer = serializer;
        // Registered in the constructor because OpenByComponentUId passes Self to the presenter
        // manager, and the TaskPresenterCreated reply must find this handler.
        RegisterHandler<TaskPresenterCreated>(Handle);
    }

    public Task OpenByComponentUId(Guid componentUId)
    {
        // Priority, period and run-count parameter are sent as strings. The run-count enabled flag
        // goes separately as a bool.
        return _taskRepo
            .Ask<TaskAggregate>(new LoadTaskByComponentUId(componentUId))
            .AsOption()
            .Match(task =>
               _presenterManager
                    .Send(new AddNewTaskPresenter(
                        componentUId,
                        task.Name,
                        task.Priority.Value.ToString() ?? string.Empty,
                        task.Period.Value.ToString() ?? string.Empty,
                        task.RunCount.Parameter.Value.ToString() ?? string.Empty,
                        task.LinkedPrograms.Select(item => Translator.From(item, task)),
                        task.RunCount.IsEnabled,
                        Self)),
                    () => throw new InvalidOperationException());
    }

    private Task Handle(TaskPresenterCreated c)
    {
        // Reloads the aggregate instead of using the message's data, so the saved check compares
        // the repository's current state.
        return _taskRepo
            .Ask(new LoadTaskByComponentUId(c.ComponentUId))
            .AsOption()
            .Match(
                task => task
                    .CreateSnapshot()
                    .Some()
                    .Where(snapshot => _serializer.Ask<bool>(new HasTaskBeenSaved(snapshot)))
                    .Tap(_ => c.Presenter.Send(new MarkAsSaved()))
                    .Ignore(),
                () => throw new InvalidOperationException());
    }
}
