/*
 * Describes moving issues from one user to another, each user given by id, email, display names
 * and avatar data.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Issues.Models;

public class IssuesReassignationModel
{
    public UserData? FromUser { get; set; }
    public UserData? ToUser { get; set; }

    /// <summary>
    /// Nested user shape like HelpRequestModel's collaborator, but without the virtual-user flag.
    /// </summary>
    public class UserData
    {
        public Id<User> UserId { get; set; }

        public string? Email { get; set; }

        public string? DisplayName { get; set; }

        public string? OriginalDisplayName { get; set; }

        public string? AvatarPath { get; set; }

        public string? AvatarVariant { get; set; }
    }
}
