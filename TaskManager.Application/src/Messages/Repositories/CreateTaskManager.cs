/*
 * Message that carries a task manager aggregate for creation, with an optional domain event
 * handler that defaults to null.
 */
using AgentModel;
using FunctionalProgramming;

namespace TaskManager.Application.Messages.Repositories
{
    using TaskManager = Domain.TaskManager;
    using static Option;
    using static Prelude;

    internal sealed class CreateTaskManager
    {
        internal CreateTaskManager(TaskManager aggregate, DomainEventHandler handler = null)
        {
            Aggregate = aggregate;
            Handler = handler;
        }

        internal TaskManager Aggregate { get; }
        internal DomainEventHandler Handler { get; }
    }
}
