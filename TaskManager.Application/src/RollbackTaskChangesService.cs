/*
 * Rolls a task back to the most recent snapshot stored for it in the event store by sending
 * commands to the task aggregate rather than overwriting it. RollbackBy loads the task and its
 * snapshot. RollbackTaskAggregate then unlinks programs the snapshot lacks, links programs only
 * the snapshot has, and restores priority, period and run-count settings. Each repository update
 * carries a domain event handler that gains handlers step by step. Those Handle methods turn
 * domain events into integration events on the event handler and into messages for the task
 * manager and task presenters, while UpdateTasksErrors reports the error state of each task
 * touched.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;

using EditorModule.MessageSystem;
using EditorModule.Messages.Events;

using FunctionalProgramming;

using System.Collections.Immutable;

using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Domain.Task.Commands;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Application.Messages.Repositories;
using TaskManager.Application.Messages.TaskManagerPresenter;
using TaskManager.Application.Messages.TaskPresenter;

using UniformResourceName;

using static FunctionalProgramming.Prelude;

using IEventStore = AgentModel.Implementations.IEventStore;

namespace TaskManager.Application
{
    /// <summary>
    /// Holds only injected agents and no rollback state of its own, so the result of each rollback
    /// depends entirely on what the repositories and the event store answer.
    /// </summary>
    internal sealed class RollbackTaskChangesService : IRollbackTaskChangesService
    {
        /// <summary>
        /// Source and target of all task reads and updates. Each change is sent as an update
        /// message that carries the command logic as a lambda, together with the event handler for
        /// the events it raises.
        /// </summary>
        private readonly IRepositoryAgent< TaskAggregate > _taskRepository;
        /// <summary>
        /// Used only in GetTaskManagerPresenter, to map a task's unique id to the component id of
        /// its task manager.
        /// </summary>
        private readonly IRepositoryAgent< Domain.TaskManager > _taskManagerRepository;
        /// <summary>
        /// Queried for all known program names so that programs linked back during rollback can be
        /// checked for existence.
        /// </summary>
        private readonly IRepositoryAgent< Domain.Program.Program > _programRepository;
        private readonly IReplyAgent _taskManagerPresenterManager;
        private readonly IReplyAgent _taskPresenterManager;
        private readonly IDomainHandlers _domainHandlers;
        /// <summary>
        /// Supplies the latest TaskSnapshot, looked up by the task's unique id as a string.
        /// </summary>
        private readonly IEventStore _eventStore;
        /// <summary>
        /// Receives the integration events built by the Handle methods and by UpdateTasksErrors.
        /// </summary>
        private readonly IEventHandler _eventHandler;

        /// <summary>
        /// Both presenter managers are IReplyAgent, so only the InjectAgent attributes decide which
        /// one lands in which field. Swapping them would send task-manager messages to the task
        /// presenter manager and the reverse.
        /// </summary>
        public RollbackTaskChangesService(IRepositoryAgent< TaskAggregate > taskRepository, IEventStore eventStore, IDomainHandlers domainHandlers, IRepositoryAgent< Domain.TaskManager > taskManagerRepository, [ InjectAgent(InjectingAgentType.TaskManagerPresenterManager) ] IReplyAgent taskManagerPresenterManager, IRepositoryAgent< Domain.Program.Program > programRepository, [ InjectAgent(InjectingAgentType.TaskPresenterManager) ] IReplyAgent taskPresenterManager, IEventHandler eventHandler)
        {
            _taskRepository = taskRepository;
            _eventStore = eventStore;
            _programRepository = programRepository;
            _domainHandlers = domainHandlers;
            _taskManagerRepository = taskManagerRepository;
            _taskManagerPresenterManager = taskManagerPresenterManager;
            _eventHandler = eventHandler;
            _taskPresenterManager = taskPresenterManager;
        }

        /// <summary>
        /// Rolls back the task that owns the given component. It throws InvalidOperationException
        /// when no task is found for the component or no snapshot exists for the task, so callers
        /// get an exception rather than a silent no-op.
        /// </summary>
        public Task RollbackBy(Guid componentUId)
        {
            // The error, validity and order-change handlers are registered here, before any step
            // runs, so they are in place for every update that follows. Handlers for the events of
            // a single step are added inside RollbackTaskAggregate.
            return _taskRepository.Ask< TaskAggregate >(new LoadTaskByComponentUId(componentUId))
                                  .AsOption()
                                  .Match(task => _eventStore.Ask< TaskSnapshot >(new GetLatestSnapshot(task.UniqueId.ToString()))
                                                            .AsOption()
                                                            .Match(snapshot => RollbackTaskAggregate(
                                                                       task, snapshot, _domainHandlers.RegisterHandler< HighPriorityProgramErrorChanged >(Handle)
                                                                                                      .AddHandler< ProgramLinkBecomeValid >(Handle, _domainHandlers)
                                                                                                      .AddHandler< ProgramLinkOrderChanged >(Handle, _domainHandlers)),
                                                                   () =>
                                                                   {
                                                                       throw new InvalidOperationException();
                                                                   }),
                                         () =>
                                         {
                                             throw new InvalidOperationException();
                                         });
        }

        /// <summary>
        /// Compares the loaded task with the snapshot and issues only the changes needed. Example:
        /// task links {A, B} and snapshot links {B, C} lead to unlinking A, then linking C.
        /// Parameters are rolled back only if priority, period or run count differs.
        /// </summary>
        private Task RollbackTaskAggregate(TaskAggregate             task,
                                           TaskSnapshot              snapshot,
                                           DomainEventHandler handler)
        {
            // Each Map replaces the carried value with a new difference list. If runs its action
            // only for a non-empty list, so a task whose links already match the snapshot sends no
            // link commands. Unlinking is issued before linking.
            return Some(task)
                   .Map(c => task.LinkedPrograms.Where(l => !snapshot.LinkedPrograms.Contains(l)))
                   .If(list => !list.IsEmpty,
                       programLinkToBeRemoved => UnlinkProgramsFromTaskBy(task.ComponentUId, programLinkToBeRemoved, handler.AddHandler< ProgramUnlinked >(Handle, _domainHandlers)))
                   .Map(c => snapshot.LinkedPrograms.Where(l => !task.LinkedPrograms.Contains(l)))
                   .If(list => !list.IsEmpty,
                       programLinksToBeAdded => Some(programLinksToBeAdded)
                                                .Tap(async _ =>
                                                {
                                                    // Program names are loaded fresh for the linking
                                                    // step. When the repository yields nothing, an empty
                                                    // list is used, so ValidateProgramExistence then
                                                    // sees no known programs.
                                                    FList< ProgramName > existProgramNames = (await _programRepository.Ask< FList< ProgramName > >(new LoadAllProgramNames()))
                                                                                             .AsOption()
                                                                                             .GetOrElse(FList< ProgramName >.Empty);

                                                    // The ProgramsLinked handler is given the handler
                                                    // itself, so the follow-up multi-call error update
                                                    // it sends raises its events through the same
                                                    // handler chain.
                                                    await LinkProgramsToTaskBy(task.ComponentUId, programLinksToBeAdded, existProgramNames, 
                                                                               handler.AddHandler< ProgramsLinked >(ev => Handle(ev, handler), _domainHandlers));
                                                }))
                   .Where(c => !Equals(task.Priority.Value, snapshot.Priority.Value) ||
                               !Equals(task.Period.Value, snapshot.Period.Value) ||
                               !Equals(task.RunCount, snapshot.RunCount))
                   .Tap(c => RollbackTaskParameters(task.ComponentUId, snapshot, handler.AddHandler< TaskPriorityChanged >(Handle, _domainHandlers)))
                   .Ignore();
        }

        /// <summary>
        /// Unlinks the given links from one task, then corrects multi-call errors on the other
        /// loaded tasks. The specification built from the removed program names selects which tasks
        /// the update lambda receives.
        /// </summary>
        private Task UnlinkProgramsFromTaskBy(Guid                 taskComponentUId,
                                              FList< ProgramLink > programLinksToBeRemoved,
                                              DomainEventHandler   domainEventHandler)
        {
            // The target task is picked from the loaded list by component id. If it is absent,
            // InvalidOperationException is thrown inside the update; SingleOrDefault also throws
            // if the id matches more than one task.
            return _taskRepository.Send(new UpdateTasksBySpecification(
                                           tasks => tasks.SingleOrDefault(task => task.ComponentUId == taskComponentUId)
                                                         .AsOption()
                                                         .Match(task =>
                                                                Some(task)
                                                                   .Tap(_ => task.Execute(new UnlinkPrograms(programLinksToBeRemoved)))
                                                                   .Tap(_ => programLinksToBeRemoved.DistinctBy(l => l.ProgramName)
                                                                                                    .ForEach(link =>
                                                                                                    {
                                                                                                        // This runs after UnlinkPrograms, so counts reflect
                                                                                                        // the removal. A program whose links across the
                                                                                                        // loaded tasks add up to exactly one loses its
                                                                                                        // MultiProgramCallError on the task holding it.
                                                                                                        // Example: P linked once in T1 and once in T2, then
                                                                                                        // unlinked from T1, counts 1, so T2 is cleared.
                                                                                                        // DistinctBy stops this from repeating for a program
                                                                                                        // removed at several orders.
                                                                                                        FindSingleTaskWithSingleLinkBy(link.ProgramName, tasks)
                                                                                                           .Tap(t => t.Execute(new RemoveProgramError< MultiProgramCallError >(link.ProgramName)));
                                                                                                    }))
                                                                   .Tap(_ => UpdateTasksErrors(tasks)),
                                                                () =>
                                                                {
                                                                    throw new InvalidOperationException();
                                                                }),
                                           new AtLeastOneProgramToTaskBelongingSpecification(programLinksToBeRemoved.Select(p => p.ProgramName)),
                                           domainEventHandler));
        }

        /// <summary>
        /// Links programs to a task and then checks each linked name against existProgramNames.
        /// LinkPrograms receives names and orders as two parallel arrays taken from the same list,
        /// so index i of each array belongs to the same link. Reordering either Select would pair
        /// names with the wrong orders.
        /// </summary>
        private Task LinkProgramsToTaskBy(Guid                     taskComponentUId,
                                          FList< ProgramLink >     programLinksToBeAdded,
                                          FList< ProgramName >     existProgramNames,
                                          DomainEventHandler domainEventHandler)
        {
            return _taskRepository.Send(new UpdateTaskByComponentUId(taskOption =>
                                                                     {
                                                                        // A missing task throws InvalidOperationException
                                                                        // instead of being skipped, so the send fails rather
                                                                        // than silently linking nothing.
                                                                        taskOption.Match(task => 
                                                                                         Some(task)
                                                                                            .Tap(_ => task.Execute(new LinkPrograms(
                                                                                                                      programLinksToBeAdded.Select(p => p.ProgramName).ToImmutableArray(),
                                                                                                                      programLinksToBeAdded.Select(p => p.Order).ToImmutableArray())))
                                                                                            .Tap(_ => task.Execute(new ValidateProgramExistence(existProgramNames))),
                                                                                         () =>
                                                                                         {
                                                                                             throw new InvalidOperationException();
                                                                                         });
                                                                     },
                                                                     taskComponentUId,
                                                                     domainEventHandler));
        }

        /// <summary>
        /// Restores priority, period and run-count settings from the snapshot. Values are passed to
        /// the commands as strings, with an empty string when ToString yields null.
        /// </summary>
        private Task RollbackTaskParameters(Guid taskComponentUId,           TaskSnapshot snapshot, DomainEventHandler handler)
        {
            return _taskRepository.Send(new UpdateTaskByComponentUId(taskOption =>
                                                                     {
                                                                        // The If steps run in order on the same aggregate.
                                                                        // Each parameter is changed only when it differs
                                                                        // from the snapshot, and later predicates are
                                                                        // checked after earlier commands have run.
                                                                        taskOption.Match(task => 
                                                                                         Some(task)
                                                                                            .If(t => !Equals(t.Priority.Value, snapshot.Priority.Value), t => t.Execute(new ChangeTaskPriority(snapshot.Priority.Value.ToString() ?? string.Empty)))
                                                                                            .If(t => !Equals(t.Period.Value, snapshot.Period.Value),     t => t.Execute(new ChangeTaskPeriod(snapshot.Period.Value.ToString() ?? string.Empty)))
                                                                                            .If(t => !Equals(t.RunCount.Parameter.Value, snapshot.RunCount.Parameter.Value),
                                                                                                t =>
                                                                                                {
                                                                                                    // A run count is changed only with the limiter
                                                                                                    // switched on first; the next If then restores the
                                                                                                    // snapshot's enabled flag. Example: limiter off with
                                                                                                    // count 5 and snapshot off with count 3. The limiter
                                                                                                    // is switched on and the count set to 3, then the
                                                                                                    // last check sees on versus off and switches it off
                                                                                                    // again.
                                                                                                    Some(t)
                                                                                                       .If(_ => !t.RunCount.IsEnabled, _ => t.Execute(new SwitchRunCountLimiter(true)))
                                                                                                       .Tap(_ => t.Execute(new ChangeTaskRunCount(snapshot.RunCount.Parameter.Value.ToString() ?? string.Empty)));
                                                                                                })
                                                                                            .If(t => !Equals(t.RunCount.IsEnabled, snapshot.RunCount.IsEnabled),
                                                                                                t => t.Execute(new SwitchRunCountLimiter(snapshot.RunCount.IsEnabled))),
                                                                                         () =>
                                                                                         {
                                                                                             throw new InvalidOperationException();
                                                                                         });
                                                                     },
                                                                     taskComponentUId,
                                                                     handler.AddHandler< TaskPriorityChanged >(Handle, _domainHandlers)));
        }

        /// <summary>
        /// Forwards an order change three ways: an integration event, the task manager presenter
        /// and the task presenter. Presenter messages are sent only when a lookup returns a
        /// presenter, but a task with no task manager id still throws from GetTaskManagerPresenter.
        /// </summary>
        private Task Handle(ProgramLinkOrderChanged e)
        {
            Task[] tasks =
            [
                _eventHandler.Send(new ProgramLinkOrderChangedEvent()
                                   {
                                       TaskComponentUId = e.TaskComponentUId,
                                       SenderPluginUrn  = Urn.FromNss(Constants.TaskPluginName),
                                       ProgramName      = e.ProgramName.Value,
                                       NewOrder         = e.NewOrder,
                                       OldOrder         = e.OldOrder
                                   }),
                GetTaskManagerPresenter(e.TaskUniqueId)
                   .Tap(presenter => presenter.Send(new Messages.TaskManagerPresenter.UpdateProgramLinkOrder(e.TaskUniqueId, e.ProgramName.Value, e.OldOrder, e.NewOrder))),
                GetTaskPresenter(e.TaskComponentUId)
                   .Tap(presenter => presenter.Send(new Messages.TaskPresenter.UpdateProgramLinkOrder(e.ProgramName.Value, e.OldOrder, e.NewOrder)))
            ];

            // WhenAll completes once all three sends finish and faults if any of them fails.
            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Reports newly linked programs to the task manager presenter and as an integration event.
        /// It then flags programs that are now linked from more than one task.
        /// </summary>
        private Task Handle(ProgramsLinked ev, DomainEventHandler handler)
        {
            // links holds the event's links sorted by order and feeds only the integration event.
            // The presenter message uses ev.ProgramLinks in the order the event holds them.
            return Some(ev)
                  .Map(c => ev.ProgramLinks.OrderBy(l => l.Order).ToFList())
                  .Tap(links =>
                  {
                      Task[] tasks =
                      [
                          GetTaskManagerPresenter(ev.TaskUniqueId)
                             .Tap(presenter => presenter.Send(
                                                   new AddProgramsToTask(ev.TaskUniqueId,
                                                                         ev.ProgramLinks.Select(p => p.ProgramName.Value)
                                                                                        .ToImmutableArray(),
                                                                         ev.ProgramLinks.Select(p => p.Order).ToImmutableArray(),
                                                                         Translator.From((Option< ProgramError >)None)))),
                          _eventHandler.Send(new ProgramsLinkedToTaskEvent()
                                             {
                                                 SenderPluginUrn  = Urn.FromNss(Constants.TaskPluginName), TaskComponentUId = ev.TaskComponentUId, ProgramNames = links.Select(l => l.ProgramName.Value).ToList().ToImmutableArray(),
                                                 ProgramExecutionOrder = links.Select(l => l.Order).ToList().ToImmutableArray()
                                             }),
                          _taskRepository.Send(new UpdateTasksBySpecification(
                                                  tasks => Some(tasks)
                                                           .Where(list => list.Count() > 1)
                                                           .Tap(_ => tasks.ForEach(task =>
                                                           {
                                                               // With more than one task selected, every selected
                                                               // task that links a newly linked program gets a
                                                               // MultiProgramCallError for it. Example: P newly
                                                               // linked to T1 while T2 already links P, so both
                                                               // tasks are flagged. With one task or none, no
                                                               // errors are added.
                                                               ev.ProgramLinks.ForEach(programLink =>
                                                               {
                                                                   Some(programLink)
                                                                      .Where(_ => task.LinkedPrograms.Any(l => l.ProgramName == programLink.ProgramName))
                                                                      .Tap(_ => task.Execute(new AddProgramError(programLink.ProgramName, new MultiProgramCallError())));
                                                               });
                                                           }))
                                                           .MatchAll(() => UpdateTasksErrors(tasks)),
                                                  new AtLeastOneProgramToTaskBelongingSpecification(ev.ProgramLinks.Select(p => p.ProgramName)),
                                                  handler))
                      ];

                      return Task.WhenAll(tasks);
                  })
                  .Ignore();
        }

        /// <summary>
        /// Passes the new priority to the task manager presenter as text, or an empty string when
        /// ToString yields null; no integration event is sent for it.
        /// </summary>
        private Task Handle(TaskPriorityChanged ev)
        {
            return GetTaskManagerPresenter(ev.TaskUId)
               .Tap(presenter => presenter.Send(new UpdateTaskPriority(ev.TaskUId, ev.NewPriorityValue.ToString() ?? string.Empty)));
        }

        /// <summary>
        /// Reports an unlink both as an integration event and to the task manager presenter. Both
        /// messages carry the program name and the link's execution order.
        /// </summary>
        private Task Handle(ProgramUnlinked ev)
        {
            Task[] tasks =
            [
                _eventHandler.Send(new ProgramUnlinkedFromTaskEvent()
                                   {
                                       SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName), TaskComponentUId = ev.TaskComponentUId, ProgramName = ev.ProgramName.Value,
                                       ProgramExecutionOrder = ev.ProgramExecutionOrder
                                   }),
                GetTaskManagerPresenter(ev.TaskUniqueId)
                   .Tap(presenter => presenter.Send(new RemoveProgramFromTask(ev.TaskUniqueId, ev.ProgramName.Value, ev.ProgramExecutionOrder)))
            ];

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Reports each link listed as erroneous separately, with three messages per link.
        /// Translator builds the error message and the title, and the title also uses the link's
        /// program name. In the tuple, Item1 is the message and Item2 the title, matching the
        /// ErrorMessage and ErrorTitle fields.
        /// </summary>
        private Task Handle(HighPriorityProgramErrorChanged ev)
        {
            return ev.ProgramLinksWithError.ForEach(link => Some(link)
                                                           .Map(c => (Translator.ToErrorMessage(ev.ProgramLinkError.Error), Translator.ToErrorTitle(ev.ProgramLinkError.Error, link.ProgramName)))
                                                           .Tap(tuple =>
                                                           {
                                                               Task[] tasks =
                                                               [
                                                                   _eventHandler.Send(new ProgramLinkBecameInvalidEvent()
                                                                                      {
                                                                                          SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                                                                                          TaskComponentUId = ev.TaskComponentUId, ProgramLinkOrder = link.Order, ErrorTitle = tuple.Item2, ErrorMessage = tuple.Item1, ProgramName = link.ProgramName.Value,
                                                                                          Image = Translator.From(ev.ProgramLinkError.Error)
                                                                                      }),
                                                                   GetTaskManagerPresenter(ev.TaskUniqueId)
                                                                      .Tap(presenter => presenter.Send(new Messages.TaskManagerPresenter.UpdateTaskErrors(ev.TaskUniqueId, [Translator.From(link, ev.ProgramLinkError)]))),
                                                                   GetTaskPresenter(ev.TaskComponentUId)
                                                                      .Tap(presenter => presenter.Send(new MarkProgramAsInvalid(link.ProgramName.Value, tuple.Item2, tuple.Item1, Translator.From(ev.ProgramLinkError.Error))))
                                                               ];

                                                               return Task.WhenAll(tasks);
                                                           })
                                                           .Ignore());
        }

        /// <summary>
        /// Clears a link's error. The image and the task manager error entry are built from a None
        /// error, which is how a valid link is shown, and the task presenter is told to remove the
        /// link error.
        /// </summary>
        private Task Handle(ProgramLinkBecomeValid ev)
        {
            Task[] tasks =
            [
                _eventHandler.Send(new ProgramLinkBecomeValidEvent()
                                   {
                                       SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName), TaskComponentUId = ev.TaskComponentUId, ProgramLinkOrder = ev.ProgramLink.Order,
                                       ProgramName = ev.ProgramLink.ProgramName.Value, Image = Translator.From((Option< ProgramError >)None)
                                   }),
                GetTaskManagerPresenter(ev.TaskUniqueId)
                   .Tap(presenter => presenter.Send(new Messages.TaskManagerPresenter.UpdateTaskErrors(ev.TaskUniqueId, [Translator.From(ev.ProgramLink, (Option< ProgramLinkError >)None)]))),
                GetTaskPresenter(ev.TaskComponentUId)
                   .Tap(presenter => presenter.Send(new RemoveProgramLinkError(ev.ProgramLink.ProgramName.Value, Translator.From((Option< ProgramError >)None))))
            ];

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Sends exactly one event per task: ComponentErrorDetectedEvent when GetLastError has a
        /// value, otherwise ComponentErrorFixedEvent. Tasks that never had an error are therefore
        /// also reported as fixed.
        /// </summary>
        private Task UpdateTasksErrors(FList< TaskAggregate > tasks)
        {
            return tasks.ForEach(task => task.GetLastError()
                                             .Match(c =>
                                                    {
                                                        return _eventHandler.Send(new ComponentErrorDetectedEvent()
                                                        {
                                                            SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                                                            ComponentUId    = task.ComponentUId
                                                        });
                                                    },
                                                    () =>
                                                    {
                                                        return _eventHandler.Send(new ComponentErrorFixedEvent()
                                                        {
                                                            SenderPluginUrn = Urn.FromNss(Constants.TaskPluginName),
                                                            ComponentUId    = task.ComponentUId
                                                        });
                                                    }));
        }

        /// <summary>
        /// Returns the one task that holds exactly one link to the program, provided the total
        /// across all tasks is one. Example: counts [0, 1, 0] give the second task. Counts [1, 1]
        /// or [2] sum to 2 and give None, and all zeros give None.
        /// </summary>
        private static Option< TaskAggregate > FindSingleTaskWithSingleLinkBy(ProgramName          programName,
                                                                              FList< TaskAggregate > tasks)
        {
            // Once the sum is one, the fold keeps the last task whose own count is one and
            // otherwise carries the accumulator forward.
            return Some(tasks)
                  .Where(list => list.Sum(t => t.GetProgramLinksCountByProgramName(programName)) == 1)
                  .Bind(list => list.Aggregate((Option< TaskAggregate >)None, (acc, current) => current.GetProgramLinksCountByProgramName(programName) == 1 ? (Option< TaskAggregate >)current : acc));
        }

        /// <summary>
        /// Returns None, not an exception, when the task presenter manager has no presenter for the
        /// component, so callers simply skip presenter messages.
        /// </summary>
        private Task< Option< IAgent > > GetTaskPresenter(Guid taskComponentUId)
        {
            return _taskPresenterManager.Ask< IAgent >(new GetPresenterByComponentUId(taskComponentUId))
                                                   .AsOption()
                                                   .Match(taskPresenter => Task.FromResult(Some(taskPresenter)),
                                                         () => Task.FromResult((Option< IAgent >)None));
        }

        /// <summary>
        /// Resolves the presenter in two lookups: task unique id to task manager component id, then
        /// component id to presenter. A missing manager id throws InvalidOperationException, while
        /// a missing presenter yields None.
        /// </summary>
        private Task< Option< IAgent > > GetTaskManagerPresenter(Guid taskUId)
        {
            // The repository already answers with an Option, so Match is applied directly without
            // the AsOption conversion used elsewhere.
            return _taskManagerRepository.Ask< Option< Guid > >(new LoadTaskManagerComponentUIdByTaskUId(taskUId))
                                         .Match(taskManagerComponentUId => _taskManagerPresenterManager.Ask< IAgent >(new GetPresenterByComponentUId(taskManagerComponentUId))
                                                                                                       .AsOption()
                                                                                                       .Match(taskManagerPresenter => Task.FromResult(Some(taskManagerPresenter)),
                                                                                                              () => Task.FromResult((Option< IAgent >)None)),
                                                () =>
                                                {
                                                    throw new InvalidOperationException();
                                                });
        }
    }
}
