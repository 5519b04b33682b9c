/*
 * Describes the user offered as helper: id, email, current and original display names, and avatar
 * path and variant.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
namespace TaskManager.Application.IssueHelpRequests;
public interface IHelperData
{
  Id<User> UserId { get; }
  string Email { get; }
  string DisplayName { get; }
  string OriginalDisplayName { get; }
  string AvatarPath { get; }
  string AvatarVariant { get; }
}
