using System;

using AgentModel.Contract;

namespace TaskManager.Application.Messages.PresenterManagers;

/// <summary>
/// Сообщение о том, что задача создала свое представление.
/// </summary>
public sealed class TaskPresenterCreated
{
    /// <summary>
    /// Создание сообщения.
    /// </summary>
    public TaskPresenterCreated(Guid componentUId, IAgent presenter)
    {
        // Presenter is internal, so code outside the assembly sees only the component identifier.
        Presenter = presenter;
        ComponentUId = componentUId;
    }

    /// <summary>
    /// Идентификатор компонента задачи.
    /// </summary>
    public Guid ComponentUId { get; }

    /// <summary>
    /// Представление.
    /// </summary>
    internal IAgent Presenter { get; }
}
