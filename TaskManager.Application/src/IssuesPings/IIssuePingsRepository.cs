/*
 * Adds fetching an issue's pings by issue id alone, with no owner user, to the event-sourced
 * repository.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssuePings;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
namespace TaskManager.Application.IssuesPings;
public interface IIssuePingsRepository
  : IEventSourcedEntityRepository<TaskManager.Domain.IssuePings.IssuePings>
{
  TaskManager.Domain.IssuePings.IssuePings GetForIssue(Id<Issue> issueId);
}
