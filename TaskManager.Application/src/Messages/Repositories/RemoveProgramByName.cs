using TaskManager.Application.Domain.Program;
using AgentModel;

namespace TaskManager.Application.Messages.Repositories;

/// <summary>
/// Удаление программы по имени.
/// </summary>
internal sealed class RemoveProgramByName
{
    /// <summary>
    /// Удаление программы по имени.
    /// </summary>
    public RemoveProgramByName(ProgramName name, DomainEventHandler handler = null!)
    {
        // The handler defaults to null when omitted, so a consumer cannot assume one was supplied.
        Handler = handler;
        Name = name;
    }

    internal DomainEventHandler Handler { get; }

    internal ProgramName Name { get; }
}
