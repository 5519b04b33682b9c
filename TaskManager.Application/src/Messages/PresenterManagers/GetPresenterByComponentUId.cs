using System;

namespace TaskManager.Application.Messages.PresenterManagers;

/// <summary>
/// Получение представления по его UId компонента.
/// </summary>
public sealed class GetPresenterByComponentUId
{
    /// <summary>
    /// Request for the presenter bound to the given component identifier.
    /// </summary>
    public GetPresenterByComponentUId(Guid componentUId)
    {
        ComponentUId = componentUId;
    }

    public Guid ComponentUId { get; }
}
