/*
 * Adds fetching the help requests of an issue to the event-sourced repository.
 */
using System.Data;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueHelpRequests;
namespace TaskManager.Application.IssueHelpRequests;
public interface IIssueHelpRequestsRepository : IEventSourcedEntityRepository<Domain.IssueHelpRequests.IssueHelpRequests>
{
  Domain.IssueHelpRequests.IssueHelpRequests GetForIssue(Id<Issue> issueId);

  /// <summary>
  /// Overload that reads within a database transaction supplied by the caller, for use inside a
  /// transaction the caller already holds.
  /// </summary>
  Domain.IssueHelpRequests.IssueHelpRequests GetForIssue(IDbTransaction dbTransaction, Id<Issue> issueId);
}
