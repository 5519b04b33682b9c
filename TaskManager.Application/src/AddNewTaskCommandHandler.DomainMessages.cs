/*
 * Creates a new task. It builds the task aggregate from the incoming data and asks the task
 * repository to store it. The same message carries a callback that opens an event stream for the
 * new aggregate and writes its first snapshot. A TaskStored handler registered here then reports
 * the created component back through the caller's return channel and asks the serializer agent to
 * write the task out, running both sends together.
 */
using AgentModel;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;
using EditorModule.MessageSystem;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using FunctionalProgramming;
using TaskManager.Application.BoundaryObjects;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages.Repositories;
using TaskManager.Application.Messages.Serializer;

namespace TaskManager.Application
{
    public class AddNewTaskService : IAddNewTaskService
    {
        private readonly IRepositoryAgent<Domain.Task.TaskAggregate> _taskRepo;
        private readonly IDomainHandlers _domainHandlers;
        private readonly IAgent _serializer;
        private readonly IEventStore _eventStore;
        public AddNewTaskService(IRepositoryAgent<Domain.Task.TaskAggregate> taskRepository, IDomainHandlers domainHandlers, [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer, IEventStore eventStore)
        {
            _taskRepo = taskRepository;
            _domainHandlers = domainHandlers;
            _serializer = serializer;
            _eventStore = eventStore;
        }
        public Task AddNew(TaskData taskData, IMessageChannel<CreateComponentResult> returnChannel)
        {
            // The file path is the component folder joined with the task name, with no extension.
            // For example, folder "Tasks" and name "T1" give "Tasks\T1" on Windows, which is later
            // reported as "Tasks\T1.json".
            string fileName = Path.Combine(taskData.ComponentPath, taskData.Name);
            // Paths of MaxFileNameLength (260) characters or more are rejected before anything is
            // created, so 259 characters is the longest accepted path.
            if (fileName.Length >= Constants.MaxFileNameLength)
                throw new InvalidOperationException($"{Properties.Resources.FilePathIsGreaterThanAllowed} {Properties.Resources.TaskWasNotRenamed}");
            var task = new Domain.Task.TaskAggregate(
                Guid.NewGuid(),
                fileName,
                taskData.ComponentUId,
                taskData.Name,
                CreateTaskParameter(taskData.Priority),
                CreateTaskParameter(taskData.Period),
                CreateTaskParameter(taskData.RunCount),
                WatchDog.AsDisabled(),
                taskData.MaxProgramsCount,
                FList.Empty);
            // The snapshot and aggregate id are computed once and shared by both event-store
            // messages. The stream is created before the snapshot is appended to it.
            return _taskRepo.Send(new CreateTaskAggregate(
                task,
                t => Prelude.Some(t)
                    .Map(_ => (snapshot: t.CreateSnapshot(), aggregateId: t.UniqueId.ToString()))
                    .Tap(tuple => _eventStore.Send(new CreateEventStream(tuple.aggregateId)))
                    .Tap(tuple => _eventStore.Send(new AppendSnapshotToStream(tuple.aggregateId, tuple.snapshot))),
                _domainHandlers.RegisterHandler<TaskStored>(ev => Task.WhenAll(
                    returnChannel.Send(new CreateComponentResult()
                    {
                        Component = new CyclicTaskComponent() { UniqueId = taskData.ComponentUId, ProgramLinks = ImmutableArray<EditorModule.Messages.ProgramLink>.Empty },
                        FileNames = ImmutableArray.Create(Path.ChangeExtension(task.FileName, Constants.TaskFileExtension))
                    }).AsTask(),
                    _serializer.Send(new Serialize(ev.Task))
                ))));
        }

        /// <summary>
        /// Copies the limits, type and channel from the data. The data's DefaultValue fills both
        /// the third and the fifth constructor arguments.
        /// </summary>
        private static Domain.Task.Parameter CreateTaskParameter(TaskParameterData data)
            => new Domain.Task.Parameter(data.Min, data.Max, data.DefaultValue, data.Type, data.DefaultValue, data.ChannelId);
    }
}
