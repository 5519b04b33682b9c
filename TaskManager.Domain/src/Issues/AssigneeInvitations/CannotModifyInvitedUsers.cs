/*
 * Operation error about changing invited users; the caller supplies the whole message text.
 */
namespace TaskManager.Domain.Issues.AssigneeInvitations
{
  using TaskManager.Common.Exceptions;

  public class CannotModifyInvitedUsers : InvalidOperation
  {
    public CannotModifyInvitedUsers(string message)
      : base(message)
    {
    }
  }
}
