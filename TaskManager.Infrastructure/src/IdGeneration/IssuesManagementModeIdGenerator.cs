/*
 * Derives a user's issues management mode id from the user id plus ':imm'; repeated calls for one
 * user give the same id.
 */
using TaskManager.Common;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssuesManagementModeIdGenerator : IGenerateIssuesManagementModeId
{
    public Id<IssuesManagementMode> GenerateForUser(Id<User> userId)
    {
        return $"{userId}:imm";
    }
}
