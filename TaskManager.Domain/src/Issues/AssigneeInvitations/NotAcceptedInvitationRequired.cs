/*
 * Operation error with a fixed message, signalling that an invitation not yet accepted is
 * required.
 */
namespace TaskManager.Domain.Issues.AssigneeInvitations
{
  using TaskManager.Common.Exceptions;

  public class NotAcceptedInvitationRequired : InvalidOperation
  {
    public NotAcceptedInvitationRequired()
      : base("Not accepted invitation required")
    {
    }
  }
}
