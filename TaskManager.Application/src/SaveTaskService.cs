/*
 * Saves the task tied to a component. It loads the task aggregate from the repository and hands a
 * snapshot of it to the serializer agent along with a callback. The callback tells the component's
 * presenter, if one exists, that the task is saved, and then reports success on the caller's
 * channel.
 */
using AgentModel;
using AgentModel.Contract;
using EditorModule.MessageSystem;
using System;
using System.Threading.Tasks;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Application.Messages.Repositories;
using TaskManager.Application.Messages.Serializer;
using TaskManager.Application.Messages.TaskPresenter;

namespace TaskManager.Application;
public sealed class SaveTaskService:ISaveTaskService
{
    private readonly IAgent _serializer;
    private readonly IRepositoryAgent<TaskAggregate> _taskRepository;
    private readonly IReplyAgent _presenterManager;

    public SaveTaskService([InjectAgent(InjectingAgentType.Serializer)] IAgent serializer, 
        IRepositoryAgent<TaskAggregate> taskRepository, [InjectAgent(InjectingAgentType.TaskPresenterManager)] IReplyAgent presenterManager)
    {
        _serializer = serializer;
        _taskRepository = taskRepository;
        _presenterManager = presenterManager;
    }
    public async Task Save(Guid componentUId, IMessageChannel<SuccessfulResult> returnChannel)
    {
        // A component id with no task is an error, so nothing is sent to the serializer.
        var task = await _taskRepository.Ask<TaskAggregate>(new LoadTaskByComponentUId(componentUId)) ?? throw new InvalidOperationException();

        // Completion is signalled only through returnChannel, from inside this callback.
        await _serializer.Send(new Serialize(task.CreateSnapshot(), async snapshot =>
        {
            var presenter = await _presenterManager.Ask<IAgent>(new GetPresenterByComponentUId(snapshot.ComponentUId));
            if (presenter != null)
            {
                await presenter.Send(new MarkAsSaved());
            }
            // Success is reported even when no presenter is found for the component.
            await returnChannel.Send(SuccessfulResult.Instance);
        }));
    }
}
