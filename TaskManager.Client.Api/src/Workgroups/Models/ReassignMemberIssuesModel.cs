/*
 * Request body with an optional member who takes over the reassigned issues.
 */
using TaskManager.Common;

namespace TaskManager.Client.Api.Workgroups.Models;

public class ReassignMemberIssuesModel
{
    public Id<Domain.Users.User>? SubstitutionMemberId { get; set; }
}
