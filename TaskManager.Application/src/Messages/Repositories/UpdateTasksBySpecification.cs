using AgentModel;

using FunctionalProgramming;

using System;
using System.Threading.Tasks;

using TaskManager.Application.Domain.Task;

namespace TaskManager.Application.Messages.Repositories;

/// <summary>
/// Обновить данные задачи по определенной спецификации.
/// </summary>
internal class UpdateTasksBySpecification
{
    /// <summary>
    /// The update receives the whole list of tasks that satisfy the specification at once, which
    /// may be empty; the handler defaults to null.
    /// </summary>
    internal UpdateTasksBySpecification(
        Func<FList<TaskAggregate>, Task> update,
        ISpecification<TaskAggregate> specification,
        DomainEventHandler handler = default!)
    {
        Update = update;
        Specification = specification;
        Handler = handler;
    }

    /// <summary>
    /// Обновление задачи.
    /// </summary>
    internal Func<FList<TaskAggregate>, Task> Update { get; }

    /// <summary>
    /// Спецификация, которой должны удовлетворять обновляемые задачи.
    /// </summary>
    internal ISpecification<TaskAggregate> Specification { get; }

    /// <summary>
    /// Обработчик полученния данных.
    /// </summary>
    internal DomainEventHandler Handler { get; }
}
