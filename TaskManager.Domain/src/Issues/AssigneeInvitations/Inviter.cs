/*
 * Value type holding the user id of whoever sent an invitation; both FromUser and the required
 * init go through the same Unknown-id check.
 */
namespace TaskManager.Domain.Issues.AssigneeInvitations
{
  using TaskManager.Common;
  using TaskManager.Common.Exceptions;
  using TaskManager.Domain.Users;

  public struct Inviter
  {
    private readonly Id<User> _userId;

    public required Id<User> UserId
    {
      get => this._userId;
      init
      {
        // Throws ArgumentRequired when the id equals Id<User>.Unknown, so no Inviter is built this
        // way for an unknown user.
        Assert.AssertArgumentNotEquals<ArgumentRequired>(value, Id<User>.Unknown, nameof(value));
        this._userId = value;
      }
    }

    public static Inviter FromUser(Id<User> userId)
    {
      return new Inviter { UserId = userId };
    }
  }
}
