/*
 * Adds fetching an issue's lifecycle, scoped to an owner user, to the event-sourced repository.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Users;
namespace TaskManager.Application.IssueLifecycles;
public interface IIssueLifecyclesRepository
  : IEventSourcedEntityRepository<IssueLifecycle>
{
  IssueLifecycle GetForIssue(Id<User> ownerUserId, Id<Issue> issueId);
}
