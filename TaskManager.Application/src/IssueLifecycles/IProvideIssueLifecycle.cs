/*
 * Declares obtaining an issue's lifecycle for a user, given the issue id and an issue lock info
 * provider.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
namespace TaskManager.Application.IssueLifecycles;
/// <summary>
/// Never returns null.
/// </summary>
public interface IProvideIssueLifecycle
{
  IssueLifecycle ProvideFor(Id<User> userId, Id<Issue> issueId, IProvideIssueLockInfo @lock);
}
