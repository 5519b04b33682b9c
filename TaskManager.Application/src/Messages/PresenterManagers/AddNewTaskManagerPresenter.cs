using System;

using FunctionalProgramming;

using TaskManager.Application.Messages.PresenterManagers.BoundaryObjects;

namespace TaskManager.Application.Messages.PresenterManagers;

/// <summary>
/// Сообщение о том, что задача должна добавить представление
/// менеджера задач.
/// </summary>
public sealed class AddNewTaskManagerPresenter
{
    /// <summary>
    /// Carries the component identifier together with the view data of every task the new presenter
    /// must show.
    /// </summary>
    public AddNewTaskManagerPresenter(Guid componentUId, FList<TaskData> tasks)
    {
        ComponentUId = componentUId;
        Tasks = tasks;
    }

    public Guid ComponentUId { get; }

    public FList<TaskData> Tasks { get; }
}
