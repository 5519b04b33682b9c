/*
 * Repository message that targets a task by component id and hands an optional task to an update
 * callback, with an optional handler.
 */
using AgentModel;

using FunctionalProgramming;

using System;
using System.Threading.Tasks;

using TaskManager.Application.Domain.Task;

namespace TaskManager.Application.Messages.Repositories;

/// <summary>
/// Обновление состояния задачи в менеджере задач по идентификатору задачи.
/// </summary>
internal sealed class UpdateTaskByComponentUId
{
    public UpdateTaskByComponentUId(
        Func<Option<TaskAggregate>, Task> update,
        Guid componentUId,
        DomainEventHandler handler = null!)
    {
        ComponentUId = componentUId;
        Update = update;
        Handler = handler;
    }

    public UpdateTaskByComponentUId(
        Action<Option<TaskAggregate>> update,
        Guid componentUId,
        DomainEventHandler handler = null!)
    {
        ComponentUId = componentUId;

        // A synchronous callback is adapted to the asynchronous form by running it and returning a
        // completed Task, so consumers see only one Update signature.
        Update = task =>
        {
            update(task);
            return Task.CompletedTask;
        };

        Handler = handler;
    }

    public Guid ComponentUId { get; }

    public Func<Option<TaskAggregate>, Task> Update { get; }

    public DomainEventHandler Handler { get; }
}
