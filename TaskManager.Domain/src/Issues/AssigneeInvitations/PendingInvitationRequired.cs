/*
 * Operation error with a fixed message, signalling that a pending invitation is required for the
 * action.
 */
namespace TaskManager.Domain.Issues.AssigneeInvitations
{
  using TaskManager.Common.Exceptions;

  public class PendingInvitationRequired : InvalidOperation
  {
    public PendingInvitationRequired()
      : base("Pending invitation required")
    {
    }
  }
}
