/*
 * Message asking to reset a repository, optionally carrying a handler wrapped in an Option.
 */
using FunctionalProgramming;
using AgentModel;

namespace TaskManager.Application.Messages.Repositories;

/// <summary>
/// Сброс репозитория.
/// </summary>
public class ResetRepository
{
    internal ResetRepository(DomainEventHandler handler = default!)
    {
        Handler = handler;
    }

    public Option<DomainEventHandler> Handler { get; }
}
