/*
 * Message that carries a program aggregate for creation, together with an optional domain event
 * handler that stays null when the caller passes none.
 */
using AgentModel;
using FunctionalProgramming;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Messages.Repositories
{
    using static Prelude;

    internal sealed class CreateProgram
    {
        internal Program Aggregate { get; }
        internal DomainEventHandler Handler { get; }

        internal CreateProgram(Program aggregate, DomainEventHandler handler = null)
        {
            Aggregate = aggregate;
            Handler = handler;
        }
    }
}
