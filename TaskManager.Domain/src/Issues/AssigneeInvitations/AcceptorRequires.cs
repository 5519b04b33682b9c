/*
 * Permission error with a fixed message, signalling that an acceptor is required.
 */
namespace TaskManager.Domain.Issues.AssigneeInvitations
{
  using TaskManager.Common.Exceptions;

  public class AcceptorRequires : InvalidPermissions
  {
    public AcceptorRequires()
      : base("Acceptor required")
    {
    }
  }
}
