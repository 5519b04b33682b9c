using TaskManager.Common;
using TaskManager.Domain.Users;
namespace TaskManager.Application;
/// <summary>
/// This interface is intended to be observed by the <see cref="UserProfile"/> instances
/// so that they can get notified about the logout of the associated user.
/// </summary>
public interface IObserveUserProfileLogout
{
  /// <summary>
  /// Called with the id of the user who logged out, so one observer can tell which account ended.
  /// </summary>
  void UserLoggedOut(Id<User> userId);
}
