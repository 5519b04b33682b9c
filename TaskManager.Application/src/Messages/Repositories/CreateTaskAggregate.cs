/*
 * Message that carries a new task aggregate for creation, along with an async callback that
 * receives that aggregate and an optional domain event handler.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using FunctionalProgramming;
using TaskManager.Application.Domain.Task;

namespace TaskManager.Application.Messages.Repositories
{
    using static Prelude;

    internal sealed class CreateTaskAggregate
    {
        internal CreateTaskAggregate(
            TaskAggregate aggregate, 
            Func<TaskAggregate, Task> onCreated, 
            DomainEventHandler handler = null)
        {
            Aggregate = aggregate;
            // OnCreated has no default and no null check, unlike the handler, which defaults to
            // null.
            OnCreated = onCreated;
            Handler = handler;
        }

        internal TaskAggregate Aggregate { get; }
        internal DomainEventHandler Handler { get; }
        internal Func<TaskAggregate, Task> OnCreated { get; }
    }
}
