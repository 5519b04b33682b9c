/*
 * Adds fetching a user's issues management mode by user id to the event-sourced repository.
 */
using TaskManager.Common;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Users;
namespace TaskManager.Application.IssuesManagementModes;
public interface IIssuesManagementModesRepository
  : IEventSourcedEntityRepository<IssuesManagementMode>
{
  IssuesManagementMode GetByUserId(Id<User> userId);
}
