/*
 * Declares obtaining the notifications entity of an issue for a user, given the issue id and an
 * issue lock info provider.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
namespace TaskManager.Application.IssueNotifications;
/// <summary>
/// Never returns null.
/// </summary>
public interface IProvideIssueNotifications
{
  global::TaskManager.Domain.IssueNotifications.IssueNotifications ProvideFor(Id<User> userId, Id<Issue> issueId, IProvideIssueLockInfo @lock);
}
