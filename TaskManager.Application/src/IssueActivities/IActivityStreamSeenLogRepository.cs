/*
 * Adds fetching an issue's activity stream seen log to the event-sourced repository; the lookup
 * takes both the issue and the owner user.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
namespace TaskManager.Application.IssueActivities;
public interface IActivityStreamSeenLogRepository
  : IEventSourcedEntityRepository<IssueActivityStreamSeenLog>
{
  IssueActivityStreamSeenLog GetForIssue(Id<Issue> issueId, Id<User> ownerUserId);
}
