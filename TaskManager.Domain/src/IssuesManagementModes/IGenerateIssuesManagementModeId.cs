/*
 * Derives a user's issues management mode id from that user's id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssuesManagementModes;

public interface IGenerateIssuesManagementModeId : IGenerateEntityIdentifier
{
    public Id<IssuesManagementMode> GenerateForUser(Id<User> user);
}
