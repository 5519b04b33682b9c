/*
 * Repository of IssueOverdueObserver entities; it adds nothing to the generic event-sourced
 * repository contract.
 */
using TaskManager.Domain.IssueOverdueObservers;
namespace TaskManager.Application.Issues;
public interface IIssuesOverdueObserversRepository
  : IEventSourcedEntityRepository<IssueOverdueObserver>
{
}
