/*
 * Deserializes a stored task and opens it as a component. The serializer agent is asked for a
 * snapshot result. On success, a TaskStored handler that answers the request's return channel is
 * registered first, then a TaskAggregate rebuilt from the snapshot is sent to the repository with
 * a creation callback and that handler. The callback opens an event stream under the aggregate's
 * id and seeds it with a snapshot. On failure the exception goes back to the same return channel
 * as a SystemErrorResult.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages;
using AgentModel.Messages.EventStore;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using Ninject;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages.Repositories;
using TaskManager.Application.Messages.Serializer;

namespace TaskManager.Application;

internal sealed class OpenTaskFromFileService
    : IOpenTaskFromFileService
{
    private readonly IReplyAgent _serializer;
    private readonly IRepositoryAgent<TaskAggregate> _taskRepo;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IEventStore _eventStore;

    public OpenTaskFromFileService(
        [InjectAgent(InjectingAgentType.Serializer)] IReplyAgent serializer,
        IRepositoryAgent<TaskAggregate> taskRepo,
        IDomainHandlers domainHandlers,
        IEventStore eventStore)
    {
        _serializer = serializer;
        _taskRepo = taskRepo;
        _domainHandlers = domainHandlers;
        _eventStore = eventStore;
    }

    public Task Handle(Deserialize c)
    {
        // Ask yields the Result directly rather than a Task, so the success or error branch is
        // chosen before anything is registered or sent.
        var result = _serializer.Ask<Result<Domain.TaskSnapshot>>(c);

        return result.Match(
            snapshot =>
            {
                // The registered handler travels inside CreateTaskAggregate. If the option is
                // empty, Tap skips building and sending the aggregate entirely.
                var handler = _domainHandlers
                    .RegisterHandler<TaskStored>(HandleTaskStored(c.Header.ReturnChannel))
                    .AsOption();

                return handler.Tap(registeredHandler =>
                {
                    return TaskAggregate
                        .FromSnapshot(snapshot)
                        .AsOption()
                        .Tap(newTask =>
                            _taskRepo
                                .Send(
                                    new CreateTaskAggregate(
                                        newTask,
                                        OnNewTaskRepositoryCreated,
                                        registeredHandler)));

                    Task OnNewTaskRepositoryCreated(TaskAggregate t)
                    {
                        // Both messages use the same id string. The stream is created first and
                        // the snapshot appended after, so the append targets an existing stream.
                        return t
                            .Some()
                            .Map(_ => (t.CreateSnapshot(), t.UniqueId.ToString()))
                            .Tap(tuple => _eventStore.Send(new CreateEventStream(tuple.Item2)))
                            .Tap(tuple => _eventStore.Send(new AppendSnapshotToStream(tuple.Item2, tuple.Item1)));
                    }
                });
            },
            ex => c
                .Header.ReturnChannel
                .Send(new SystemErrorResult(ex))
                .AsTask());
    }

    /// <summary>
    /// Closes over the caller's return channel. Each TaskStored event becomes a CyclicTaskComponent
    /// keyed by the task's ComponentUId, with every linked program mapped through Translator.To.
    /// </summary>
    private static Func<TaskStored, Task> HandleTaskStored(IMessageChannel<OpenComponentFromFileResult> returnChannel)
    {
        return ev => returnChannel.Send(new OpenComponentFromFileResult
        {
            Component = new CyclicTaskComponent
            {
                UniqueId = ev.Task.ComponentUId,
                ProgramLinks = ev.Task.LinkedPrograms.Select(Translator.To).ToImmutableArray()
            }
        })
        .AsTask();
    }
}
