using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Messages.Repositories;

/// <summary>
/// Загрузка задач по имени программы
/// </summary>
internal sealed class LoadTasksByProgramName
{
    /// <summary>
    /// The name is stored as given; no check is made here, so a null name reaches whoever handles
    /// the message.
    /// </summary>
    internal LoadTasksByProgramName(ProgramName name)
    {
        ProgramName = name;
    }

    /// <summary>
    /// Имя программы
    /// </summary>
    internal ProgramName ProgramName { get; }
}
