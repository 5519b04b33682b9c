/*
 * Domain event recording an editor, a removed watcher and a collection of current watcher ids for
 * an issue, flagged for notification handling.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.WatcherRemoved;

public class WatcherRemovedV1 :
    DomainEvent,
    IChangeIssueNotifications
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> EditorUserId { get; protected set; }

    public Id<User> RemovedWatcherUserId { get; protected set; }

    /// <summary>
    /// The property starts as an empty array, so the protected constructor leaves it empty rather
    /// than null.
    /// </summary>
    public IReadOnlyCollection<Id<User>> CurrentWatchers { get; protected set; } = Array.Empty<Id<User>>();

    protected WatcherRemovedV1()
    {
    }

    public WatcherRemovedV1(
        Id<Issue> issueId,
        Id<User> editorUserId,
        Id<User> removedRemovedWatcherUserId,
        IReadOnlyCollection<Id<User>> currentWatchers)
    {
        IssueId = issueId;
        EditorUserId = editorUserId;
        RemovedWatcherUserId = removedRemovedWatcherUserId;
        // A null argument is replaced by an empty array. A non-null collection is stored by
        // reference, not copied, so later changes to it show here.
        CurrentWatchers = currentWatchers ?? Array.Empty<Id<User>>();
    }

    /// <summary>
    /// The issue id is exposed through a method even though the class does not list IIssueEvent
    /// among its interfaces.
    /// </summary>
    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}
