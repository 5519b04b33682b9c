/*
 * An event for a folder deleted from an issue, identified by the issue id, the owner id and the
 * numeric folder id.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Issues.Events.FolderDeleted;

public class FolderDeletedV1 : DomainEvent
{
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }
    public long FolderId { get; protected set; }

    protected FolderDeletedV1() { }

    /// <summary>
    /// This Obsolete is error-level, so calling this constructor is a compile error and only the
    /// protected parameterless constructor stays usable from code.
    /// </summary>
    [Obsolete("Deprecated, don't use - left for backward compatibility", true)]
    public FolderDeletedV1(Id<Issue> issueId, Id<User> ownerUserId, long folderId)
    {
        IssueId = issueId;
        OwnerUserId = ownerUserId;
        FolderId = folderId;
    }
}
