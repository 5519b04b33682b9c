/*
 * Carries the optional helper that help is requested from, described by a nested collaborator
 * type.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Issues.Models;

public class HelpRequestModel
{
    public CollaboratorModel? Helper { get; set; }

    /// <summary>
    /// This nested type hides the namespace-level CollaboratorModel inside this class, and it names
    /// its id UserId instead of Id.
    /// </summary>
    public class CollaboratorModel
    {
        public Id<User> UserId { get; set; }

        public string? Email { get; set; }

        public string? DisplayName { get; set; }

        public string? OriginalDisplayName { get; set; }

        public string? AvatarPath { get; set; }

        public string? AvatarVariant { get; set; }

        public bool IsVirtualUser { get; set; }
    }
}
