/*
 * Message asking to update the task manager selected by a task id, using a synchronous callback on
 * an optional manager. UpdateTaskManagerByComponentUId keys on the component id instead.
 */
using AgentModel;

using FunctionalProgramming;

using System;

using TaskManager.Application.Domain;

namespace TaskManager.Application.Messages.Repositories;

/// <summary>
/// Обновление состояния задачи в менеджере задач по идентификатору задачи
/// </summary>
internal sealed class UpdateTaskManagerByTaskUId
{
    internal UpdateTaskManagerByTaskUId(
        Action<Option<Domain.TaskManager>> update,
        Guid taskUId,
        DomainEventHandler handler = null!)
    {
        Update = update;
        TaskUId = taskUId;
        Handler = handler;
    }

    internal Action<Option<Domain.TaskManager>> Update { get; }

    internal Guid TaskUId { get; }

    internal DomainEventHandler Handler { get; }
}
