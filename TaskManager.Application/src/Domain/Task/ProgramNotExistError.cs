namespace TaskManager.Application.Domain.Task;

/// <summary>
/// Программа не существует.
/// </summary>
internal sealed class ProgramNotExistError : ProgramError
{
    /// <summary>
    /// Приоритет
    /// </summary>
    public override int Priority => 1;
}
