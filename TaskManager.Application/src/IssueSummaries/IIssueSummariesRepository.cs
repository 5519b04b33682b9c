/*
 * Repository of IssueSummary entities; it adds nothing to the generic event-sourced repository
 * contract.
 */
using TaskManager.Domain.IssueSummaries;
namespace TaskManager.Application.IssueSummaries;
public interface IIssueSummariesRepository
  : IEventSourcedEntityRepository<IssueSummary>
{
}
