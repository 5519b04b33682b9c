/*
 * Adds fetching a user's lists assignation for an issue to the event-sourced repository.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Issues;
public interface IIssueListsAssignationRepository
  : IEventSourcedEntityRepository<IssueListsAssignation>
{
  IssueListsAssignation GetForIssue(Id<User> userId, Id<Issue> issueId);
}
