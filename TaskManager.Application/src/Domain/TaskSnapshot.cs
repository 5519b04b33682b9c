using System;

using FunctionalProgramming;

using TaskManager.Application.Domain.Task;

namespace TaskManager.Application.Domain;

/// <summary>
/// Снимок внутреннего состояния задачи
/// </summary>
public class TaskSnapshot
{
    /// <summary>
    /// Создание снимка
    /// </summary>
    internal TaskSnapshot(Guid uniqueId,
                          Guid componentUId,
                          string fileName,
                          string taskName,
                          Parameter priority,
                          Parameter period,
                          RunCountParameter runCount,
                          WatchDog watchDog,
                          int programLimit,
                          FList<ProgramLink> linkedPrograms,
                          FList<ProgramLinkError> programLinkErrors)
    {
        // All values are stored exactly as passed, with no checks for null or consistency.
        UniqueId = uniqueId;
        ComponentUId = componentUId;
        FileName = fileName;
        TaskName = taskName;
        Priority = priority;
        Period = period;
        RunCount = runCount;
        WatchDog = watchDog;
        // ProgramLimit is stored separately; nothing here checks LinkedPrograms against it.
        ProgramLimit = programLimit;
        ProgramLinkErrors = programLinkErrors;
        LinkedPrograms = linkedPrograms;
    }

    /// <summary>
    /// Идентификатор задачи
    /// </summary>
    internal Guid UniqueId { get; }

    /// <summary>
    /// Идентификатор компонента в Jint'е
    /// </summary>
    internal Guid ComponentUId { get; }

    /// <summary>
    /// Наименование файла
    /// </summary>
    internal string FileName { get; }

    /// <summary>
    /// Имя задачи
    /// </summary>
    internal string TaskName { get; }

    /// <summary>
    /// Приоритет задачи
    /// </summary>
    internal Parameter Priority { get; }

    /// <summary>
    /// Период запуска задачи
    /// </summary>
    internal Parameter Period { get; }

    /// <summary>
    /// Максимально допустимое количество запусков.
    /// </summary>
    internal RunCountParameter RunCount { get; }

    /// <summary>
    /// Сторожевой таймер задачи.
    /// </summary>
    internal WatchDog WatchDog { get; }

    /// <summary>
    /// Максимально допустимое количество программ, которое может
    /// иметь задача.
    /// </summary>
    internal int ProgramLimit { get; }

    /// <summary>
    /// Связанные программы
    /// </summary>
    internal FList<ProgramLink> LinkedPrograms { get; }

    /// <summary>
    /// Ошибки при привязке программ.
    /// </summary>
    internal FList<ProgramLinkError> ProgramLinkErrors { get; }
}
