/*
 * Permission error with a fixed message, signalling that a rejecter is required.
 */
namespace TaskManager.Domain.Issues.AssigneeInvitations
{
  using TaskManager.Common.Exceptions;

  public class RejecterRequired : InvalidPermissions
  {
    public RejecterRequired()
      : base("Rejecter required")
    {
    }
  }
}
