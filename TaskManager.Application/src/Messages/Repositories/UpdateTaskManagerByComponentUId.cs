/*
 * Message asking to update the task manager keyed by a component id, through a synchronous
 * callback that receives an optional manager. The handler defaults to null.
 */
using AgentModel;

using FunctionalProgramming;

using System;

using TaskManager.Application.Domain;

namespace TaskManager.Application.Messages.Repositories;

/// <summary>
/// Обновление состояния задачи в менеджере задач по идентификатору задачи.
/// </summary>
internal sealed class UpdateTaskManagerByComponentUId
{
    public UpdateTaskManagerByComponentUId(
        Action<Option<Domain.TaskManager>> update,
        Guid componentUId,
        DomainEventHandler handler = null!)
    {
        Update = update;
        ComponentUId = componentUId;
        Handler = handler;
    }

    public Action<Option<Domain.TaskManager>> Update { get; }

    public Guid ComponentUId { get; }

    public DomainEventHandler Handler { get; }
}
