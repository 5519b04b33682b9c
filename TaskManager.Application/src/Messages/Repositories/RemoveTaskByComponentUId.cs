using AgentModel;
using System;
using System.Threading.Tasks;

using TaskManager.Application.Domain;

namespace TaskManager.Application.Messages.Repositories;

/// <summary>
/// Удаление задачи из менеджера задач по идентификатору компонента.
/// </summary>
internal sealed class RemoveTaskByComponentUId
{
    /// <summary>
    /// All three arguments are stored as given; the removed task is passed to onRemoved as a
    /// snapshot rather than the live aggregate.
    /// </summary>
    internal RemoveTaskByComponentUId(Guid componentUId, Func<TaskSnapshot, Task> onRemoved, DomainEventHandler handler)
    {
        // The task is looked up by the component identifier, not by the task's own unique
        // identifier.
        ComponentUId = componentUId;
        Handler = handler;
        OnRemoved = onRemoved;
    }
    /// <summary>
    /// Идентификатор компонента задачи.
    /// </summary>
    internal Guid ComponentUId { get; }

    /// <summary>
    /// Обработчик результата.
    /// </summary>
    internal DomainEventHandler Handler { get; }

    /// <summary>
    /// Действие после удаления задачи.
    /// </summary>
    internal Func<TaskSnapshot, Task> OnRemoved { get; }
}
