/*
 * Presenter-side data for a task: id, priority text, name, programs and an optional error message.
 * The private constructor forces creation through WithoutErrors, which sets the message to None,
 * or through WithError, which takes an error message.
 */
using FunctionalProgramming;

using System;

using TaskManager.Application.BoundaryObjects;

namespace TaskManager.Application.Messages.PresenterManagers.BoundaryObjects;

/// <summary>
/// Данные представления задачи.
/// </summary>
public sealed class TaskData
{
    /// <summary>
    /// Создание граничного объекта по задаче.
    /// </summary>
    private TaskData(Guid uniqueId,
                     string priorityValue,
                     string taskName,
                     FList<ProgramData> programs,
                     Option<string> errorMessage)
    {
        UniqueId = uniqueId;
        PriorityValue = priorityValue;
        TaskName = taskName;
        Programs = programs;
        ErrorMessage = errorMessage;
    }

    public Guid UniqueId { get; }

    public string PriorityValue { get; }

    public string TaskName { get; }

    public FList<ProgramData> Programs { get; }

    /// <summary>
    /// Unlike the other properties, this one has a public setter, so the error can be replaced
    /// after creation.
    /// </summary>
    public Option<string> ErrorMessage { get; set; }

    public static TaskData WithoutErrors(Guid uniqueId,
                                         string priorityValue,
                                         string taskName,
                                         FList<ProgramData> programs)
    {
        // Prelude.None marks that the task has no error to show.
        return new TaskData(uniqueId,
                            priorityValue,
                            taskName,
                            programs,
                            Prelude.None);
    }

    public static TaskData WithError(
        Guid uniqueId,
        string priorityValue,
        string taskName,
        FList<ProgramData> programs,
        string errorMessage)
    {
        // The plain string is passed where the constructor expects Option<string>, which relies on
        // that library's implicit conversion.
        return new TaskData(
            uniqueId,
            priorityValue,
            taskName,
            programs,
            errorMessage);
    }
}
