using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;
namespace TaskManager.Application.UserRemovals;
/// <summary>
/// Handles user removal requests.
/// </summary>
public interface IRequestUserRemoval
{
  /// <summary>
  /// Plan the removal of data for the requested user.
  /// </summary>
  /// <param name="userId"> The user whose data is to be removed. </param>
  Task RequestRemoval(Id<User> userId);
}
