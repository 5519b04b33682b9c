/*
 * An event for a folder added to an issue, holding the folder's numeric id, its owner, its path
 * and its name. Its public constructor is blocked at compile time, so only the protected
 * constructor is usable.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Issues.Events.FolderAdded;

public class FolderAddedV1 : DomainEvent
{
    public long FolderId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    /// <summary>
    /// Unlike the other properties, OwnerUserId has a public setter, so any code can change it
    /// after the event is built.
    /// </summary>
    public Id<User> OwnerUserId { get; set; }
    public string Path { get; protected set; }
    public string Name { get; protected set; }

    protected FolderAddedV1() { }

    /// <summary>
    /// Obsolete with error set to true, so any compiled call to this constructor fails to build.
    /// New instances come only through the protected constructor or reflection.
    /// </summary>
    [Obsolete("Deprecated, don't use - left for backward compatibility", true)]
    public FolderAddedV1(long folderId, Id<Issue> issueId, Id<User> ownerUserId, string path, string name)
    {
        FolderId = folderId;
        IssueId = issueId;
        OwnerUserId = ownerUserId;
        Path = path;
        Name = name;
    }
}
