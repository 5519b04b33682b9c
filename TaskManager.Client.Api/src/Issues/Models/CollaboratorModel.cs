using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// Represents a user model for collaboration within an issue.
/// </summary>
public class CollaboratorModel
{
    /// <summary>
    /// Typed user id; the other members are display data that may be null.
    /// </summary>
    public Id<User> Id { get; set; }

    public string? Email { get; set; }

    public string? DisplayName { get; set; }

    /// <summary>
    /// Kept apart from DisplayName so a local rename does not hide the source name.
    /// </summary>
    public string? OriginalDisplayName { get; set; }

    public string? AvatarPath { get; set; }

    public string? AvatarVariant { get; set; }

    public bool IsVirtualUser { get; set; }
}
