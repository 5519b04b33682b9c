using System.Collections.Generic;

using AgentModel;

namespace TaskManager.Application.Domain.Task;

/// <summary>
/// Ошибки при привязке программ к задаче
/// </summary>
internal abstract class ProgramError : ValueObject<ProgramError>
{
    /// <summary>
    /// Приоритет ошибки.
    /// </summary>
    public abstract int Priority { get; }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        // Equality depends only on Priority, so two error kinds with the same priority would
        // compare equal.
        yield return Priority;
    }
}
