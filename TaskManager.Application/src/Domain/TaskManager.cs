using System;
using System.Collections.Generic;
using System.Linq;

using AgentModel;

using TaskManager.Application.Domain.Task.Commands;

namespace TaskManager.Application.Domain;

/// <summary>
/// Менеджер задач, который управляет задачами
/// </summary>
internal sealed class TaskManager : AggregateRoot<Guid>
{
    /// <summary>
    /// Идентификаторы задач
    /// </summary>
    private readonly List<Guid> _taskUIds;

    /// <summary>
    /// Идентификатор менеджера
    /// </summary>
    public override Guid UniqueId { get; }

    /// <summary>
    /// Идентификатор компонента в Jint'е
    /// </summary>
    internal Guid ComponentUId { get; }


    /// <summary>
    /// Создание менеджера задач
    /// </summary>
    internal TaskManager(
        Guid uniqueId,
        Guid componentUId,
        IEnumerable<Guid> taskUIds)
    {
        UniqueId = uniqueId;
        ComponentUId = componentUId;
        // Copied to a private list so later changes to the caller's sequence do not affect the
        // manager.
        _taskUIds = taskUIds.ToList();

        // Both constructors must register handlers, otherwise AddTask and RemoveTask commands
        // would not be applied.
        RegisterHandlers();
    }

    /// <summary>
    /// Создание менеджера задач
    /// </summary>
    internal TaskManager(TaskManagerSnapshot snapshot)
    {
        UniqueId = snapshot.UniqueId;
        ComponentUId = snapshot.ComponentUId;
        _taskUIds = snapshot.TaskUIds.ToList();

        RegisterHandlers();
    }

    /// <summary>
    /// Создание снимка менеджера задач
    /// </summary>
    internal TaskManagerSnapshot CreateSnapshot()
    {
        // The snapshot copies the identifiers into an array, so it does not change when the
        // manager changes later.
        return new TaskManagerSnapshot(UniqueId, ComponentUId, _taskUIds);
    }

    /// <summary>
    /// Получение списка идентификаторов задач
    /// </summary>
    internal IEnumerable<Guid> GetTaskUIds()
    {
        // Returns the live list typed as IEnumerable; enumerating it while AddTask or RemoveTask
        // runs will fail.
        return _taskUIds;
    }

    /// <summary>
    /// Регистрация обработчиков
    /// </summary>
    private void RegisterHandlers()
    {
        RegisterHandler<AddTask>(Handle);
        RegisterHandler<RemoveTask>(Handle);
    }

    /// <summary>
    /// Обработать команду
    /// </summary>
    private void Handle(AddTask c)
    {
        // No duplicate check, so the same task identifier can be added twice.
        _taskUIds.Add(c.TaskUniqueId);
    }

    /// <summary>
    /// Обработать команду
    /// </summary>
    private void Handle(RemoveTask command)
    {
        // Remove drops only the first occurrence; an unknown identifier throws instead of being
        // ignored.
        if (!_taskUIds.Remove(command.TaskUId))
        {
            throw new InvalidOperationException();
        }
    }
}
