using System;
using FunctionalProgramming;

namespace TaskManager.Application.Messages.PresenterManagers;

/// <summary>
/// Сообщение о том, что задачу по указанному компоненту нужно удалить.
/// </summary>
public sealed class RemovePresenterByComponentUId
{
    /// <summary>
    /// PresenterModification is an Option, so removal can carry no modification value at all.
    /// </summary>
    public RemovePresenterByComponentUId(Guid componentUId, Option<int> presenterModification)
    {
        ComponentUId = componentUId;
        PresenterModification = presenterModification;
    }

    /// <summary>
    /// Идентификатор компонента задачи.
    /// </summary>
    public Guid ComponentUId { get; }

    /// <summary>
    /// Внесенные изменения в представление задачи
    /// </summary>
    public Option<int> PresenterModification { get; }
}
