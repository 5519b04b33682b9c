/*
 * Mutable description of a file attached to an issue. It links the file, split into a name and an
 * extension, to the issue, the issue owner and a collaborator, and adds size, thumbnail and
 * loading flags.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Issues.Models;

public class AttachmentModel
{
    public string? Id { get; set; }
    public Id<Issue> IssueId { get; set; }
    public Id<User> IssueOwnerId { get; set; }
    public Id<User> CollaboratorUserId { get; set; }

    /// <summary>
    /// File name without extension
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// File extension.
    /// </summary>
    public string? Extension { get; set; }

    /// <summary>
    /// Nullable, so a missing size stays distinct from a size of zero.
    /// </summary>
    public long? Size { get; set; }
    public bool ThumbnailAvailable { get; set; }

    public bool IsLoading { get; set; }
}
