/*
 * Adds a lookup of a user by numeric account id to the User repository; the result is nullable.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Users;
public interface IUsersRepository
  : IEventSourcedEntityRepository<User>
{
  User? GetByAccountId(long accountId);
}
