/*
 * Adds fetching an issue's activity stream by issue id alone; no owner user id is needed.
 */
using TaskManager.Domain.IssueActivities;
using TaskManager.Common;
using TaskManager.Domain.Issues;
namespace TaskManager.Application.IssueActivities;
public interface IIssueActivityStreamRepository
  : IEventSourcedEntityRepository<IssueActivityStream>
{
  IssueActivityStream GetForIssue(Id<Issue> issueId);
}
