/*
 * Permission error with a fixed message, stating that an invitation member is required.
 */
namespace TaskManager.Domain.Issues.AssigneeInvitations
{
  using TaskManager.Common.Exceptions;

  public class InvitationMemberRequired : InvalidPermissions
  {
    public InvitationMemberRequired()
      : base("Invitation member required")
    {
    }
  }
}
