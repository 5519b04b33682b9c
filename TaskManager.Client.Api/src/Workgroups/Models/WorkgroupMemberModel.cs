/*
 * Member data for a workgroup: user id and display name, plus an optional email, original display
 * name and avatar details, and a flag marking virtual users.
 */
using TaskManager.Common;

namespace TaskManager.Client.Api.Workgroups.Models;

public class WorkgroupMemberModel
{
    public Id<Domain.Users.User> UserId { get; set; } = default!;
    public string? Email { get; set; }
    public string DisplayName { get; set; } = default!;

    public string? OriginalDisplayName { get; set; }

    public string? AvatarPath { get; set; }
    public string? AvatarVariant { get; set; }

    public bool IsVirtualUser { get; set; }
}
