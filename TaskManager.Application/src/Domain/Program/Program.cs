/*
 * Aggregate root for a program, identified by its ProgramName, which compares case-insensitively.
 * It is built either from a fresh name or from a snapshot, and CreateSnapshot copies the name back
 * into a new snapshot.
 */
using AgentModel;
using TaskManager.Application.Domain.Program.Events;

namespace TaskManager.Application.Domain.Program;

public sealed class Program : AggregateRoot<ProgramName>
{
    public override ProgramName UniqueId => this.Name;
    
    internal ProgramName Name { get; }

    internal Program(ProgramName name)
    {
        Name = name;
        RegisterHandlers();
    }

    internal Program(ProgramSnapshot snapshot)
    {
        Name = snapshot.Name;
        RegisterHandlers();
    }

    internal ProgramSnapshot CreateSnapshot() => new(Name);

    private void RegisterHandlers()
    {
    }
}
