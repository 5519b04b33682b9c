/*
 * Operation error about changing an invited workgroup; the message text comes from the caller.
 */
namespace TaskManager.Domain.Issues.AssigneeInvitations
{
  using TaskManager.Common.Exceptions;

  public class CannotModifyInvitedWorkgroup : InvalidOperation
  {
    public CannotModifyInvitedWorkgroup(string message)
      : base(message)
    {
    }
  }
}
