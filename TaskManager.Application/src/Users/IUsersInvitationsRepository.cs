/*
 * Declares asynchronous storage of user invitations: lookup by sender and email, fetching the next
 * pending one, adding and updating.
 */
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Users;
public interface IUsersInvitationsRepository
{
  Task<UserInvitation?> GetByEmail(Id<User> senderId, string email);
  Task<UserInvitation?> GetNextPending();
  Task Add(UserInvitation invitation);
  Task Update(UserInvitation invitation);
}
