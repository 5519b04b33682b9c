/*
 * Operation error with a fixed message, for an attempt to remove the inviter.
 */
namespace TaskManager.Domain.Issues.AssigneeInvitations
{
  using TaskManager.Common.Exceptions;

  public class CannotRemoveInviter : InvalidOperation
  {
    public CannotRemoveInviter()
      : base("Cannot remove inviter")
    {
    }
  }
}
