using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.UserRemovals;
using TaskManager.Domain.Users;
namespace TaskManager.Application.UserRemovals;
/// <summary>
/// Allows for maintenance of user accounts removal requests. 
/// </summary>
public interface IUserRemovalRequestsRepository
  : IEventSourcedEntityRepository<UserRemovalRequests>
{
  /// <summary>
  /// Gets request info for the Master Database, not for the User database.
  /// </summary>
  /// <param name="userId">The requesting user</param>
  UserRemovalRequests GetForUser(Id<User> userId);
  
  /// <summary>
  /// Identifies the <b>current user</b> and allows to get their removal request for the <b>Master Database</b>.
  /// </summary>
  /// <param name="userId">Related user</param>
  Task<UserRemovalRequests> GetForUserAsync(Id<User> userId);
  /// <summary>
  /// Async save that takes no command, unlike Save on the base repository.
  /// </summary>
  Task SaveAsync(UserRemovalRequests userRemovalRequest);
}
