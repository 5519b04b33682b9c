using System;
using System.Collections.Generic;
using System.Linq;

namespace TaskManager.Application.Domain;

/// <summary>
/// Снимок внутреннего состояния менеджера задач
/// </summary>
internal sealed class TaskManagerSnapshot
{
    /// <summary>
    /// Создание снимка
    /// </summary>
    internal TaskManagerSnapshot(
        Guid uniqueId,
        Guid componentUId,
        IEnumerable<Guid> taskUIds)
    {
        UniqueId = uniqueId;
        ComponentUId = componentUId;
        // ToArray fixes the contents at construction time.
        TaskUIds = taskUIds.ToArray();
    }

    /// <summary>
    /// Идентификатор менеджера задач
    /// </summary>
    public Guid UniqueId { get; }

    /// <summary>
    /// Идентификатор компонента в Jint'е
    /// </summary>
    public Guid ComponentUId { get; }

    /// <summary>
    /// Идентификаторы задач
    /// </summary>
    public Guid[] TaskUIds { get; }
}
