/*
 * Declares the command for requesting help on an issue, carrying the issue, the editing user and
 * the helper's data.
 */
using TaskManager.Common;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
namespace TaskManager.Application.IssueHelpRequests;
public interface IRequestHelpCommand : TaskManager.EventSourcing.Commands.ICommand
{
  Id<Issue> IssueId { get; }
  Id<User> EditorId { get; }
  IHelperData Helper { get; }
}
