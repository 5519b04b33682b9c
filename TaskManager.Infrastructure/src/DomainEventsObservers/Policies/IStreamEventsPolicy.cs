/*
 * Handles stream events for one user inside the caller's database transaction and returns a
 * read-only collection of strings.
 */
using System.Data;
using TaskManager.Common;

namespace TaskManager.Infrastructure.DomainEventsObservers.Policies;

public interface IStreamEventsPolicy
{
    Task<IReadOnlyCollection<string>> Handle(
        IDbTransaction dbTransaction, IReadOnlyCollection<StreamEvent> events, Id<Domain.Users.User> userId);
}
