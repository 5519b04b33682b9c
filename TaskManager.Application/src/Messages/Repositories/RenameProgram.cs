/*
 * Repository message asking to rename a program from OldName to NewName. Its optional handler
 * defaults to null when omitted.
 */
using AgentModel;

using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Messages.Repositories;

internal sealed class RenameProgram
{
    internal RenameProgram(
        ProgramName oldName,
        ProgramName newName,
        DomainEventHandler handler = null!)
    {
        OldName = oldName;
        NewName = newName;
        Handler = handler;
    }

    internal ProgramName OldName { get; }

    internal ProgramName NewName { get; }

    internal DomainEventHandler Handler { get; }
}
