/*
 * Permission error with a fixed message, signalling that an issue delegation manager is required
 * for the action.
 */
namespace TaskManager.Domain.Issues.AssigneeInvitations
{
  using TaskManager.Common.Exceptions;

  public class IssueDelegationManagerRequired : InvalidPermissions
  {
    public IssueDelegationManagerRequired()
      : base("Issue delegation manager required")
    {
    }
  }
}
