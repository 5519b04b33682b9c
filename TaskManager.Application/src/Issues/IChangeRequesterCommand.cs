/*
 * Declares the command that changes an issue's requester, carrying the editor's id and the new
 * requester's id, display names, email and avatar data.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Issues;
public interface IChangeRequesterCommand : TaskManager.EventSourcing.Commands.ICommand
{
  Id<Issue> IssueId { get; }
  Id<User> EditorId { get; }
  Id<User> NewRequesterId { get; }
  string NewRequesterDisplayName { get; }
  string NewRequesterOriginalDisplayName { get; }
  string NewRequesterEmailAddress { get; }
  string NewRequesterAvatarPath { get; }
  string NewRequesterAvatarVariant { get; }
}
