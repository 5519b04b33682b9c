namespace TaskManager.Application.Domain.Task;

/// <summary>
/// Связывание программы несколько раз.
/// </summary>
internal sealed class MultiProgramCallError : ProgramError
{
    /// <summary>
    /// Приоритет
    /// </summary>
    public override int Priority => 2;
}
