/*
 * Declares obtaining a user's lists assignation for an issue; unlike the lifecycle provider it
 * takes the issue object itself and no lock info.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.Users;
namespace TaskManager.Application.IssueListsAssignations;
/// <summary>
/// Never returns null.
/// </summary>
public interface IProvideIssueListsAssignation
{
  IssueListsAssignation ProvideFor(Id<User> userId, IIssue issue);
}
