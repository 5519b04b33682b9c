/*
 * Projects issue-watcher events into one IssueWatchersView row per issue and watcher pair, written
 * through a MaterializedViewProjectionWriter. Adding a watcher initializes a row keyed by
 * "issueId;userId", removing a watcher deletes that row, and deleting an issue removes every row
 * of that issue. An archived-issue event re-creates a row for each watcher it carries, while
 * reverting that event or the issue's creation clears all rows of the issue. Lock and unlock
 * change no fields; they only call Touch on the issue's rows, using an external change source.
 */
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.Issues.Events.IssueDeleted;
using TaskManager.Domain.Issues.Events.IssueLocked;
using TaskManager.Domain.Issues.Events.IssueUnlocked;
using TaskManager.Domain.Issues.Events.WatcherAdded;
using TaskManager.Domain.Issues.Events.WatcherRemoved;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.Application;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueWatchersObserver : UserDomainEventsObserver<IssueWatchersObserver>
{
    /// <summary>
    /// Receives every insert, update and removal of IssueWatchersView rows made by this observer.
    /// </summary>
    private readonly MaterializedViewProjectionWriter<IssueWatchersView> _writer;
    private readonly ICreateMaterializedViewChangeSource _changeSourceFactory;

    public IssueWatchersObserver(UserProfile userProfile, MaterializedViewProjectionWriter<IssueWatchersView> writer, ICreateMaterializedViewChangeSource changeSourceFactory)
        : base(userProfile)
    {
        _writer = writer;
        _changeSourceFactory = changeSourceFactory;
    }

    public void When(WatcherAddedV1 watcherAdded)
    {
        // The spec and the ViewId set below both come from BuildViewId, so the same row is found
        // again later by WatcherRemovedV1.
        _writer.Initialize(new IssueWatchersViewById(watcherAdded.IssueId, watcherAdded.AddedWatcherUserId), (view, e) =>
        {
            // For issue "I1" and user "U7" this gives "I1;U7", which is the value
            // IssueWatchersViewById compares against.
            view.ViewId = IssueWatchersViewById.BuildViewId(e.IssueId, e.AddedWatcherUserId).Value;
            view.IssueId = e.IssueId.Value;
            view.WatcherUserId = e.AddedWatcherUserId.Value;
            // The row's added date is the time of the event that added the watcher.
            view.AddedDate = e.OccuredAt;
        }, watcherAdded);
    }

    public void When(IssueLockedV1 issueLocked)
    {
        // WatchersByIssueId selects the rows of every watcher of the issue, so each of them is
        // touched.
        _writer.Update(
            new WatchersByIssueId(issueLocked.IssueId),
            view => view.Touch(),
            _changeSourceFactory.CreateExternalChangeSource()
        );
    }

    public void When(IssueUnlockedV1 issueLocked)
    {
        _writer.Update(
            new WatchersByIssueId(issueLocked.IssueId),
            view => view.Touch(),
            _changeSourceFactory.CreateExternalChangeSource()
        );
    }

    public void When(WatcherRemovedV1 watcherRemoved)
    {
        _writer.Remove(new IssueWatchersViewById(watcherRemoved.IssueId, watcherRemoved.RemovedWatcherUserId), watcherRemoved);
    }

    public void When(IssueDeletedV1 issueRemoved)
    {
        // Removes the rows of all watchers of the deleted issue, not only a single pair.
        _writer.RemoveAll(new WatchersByIssueId(issueRemoved.IssueId), issueRemoved);
    }

    /// <summary>
    /// Undoing the creation of an issue leaves no watcher rows for it.
    /// </summary>
    public void Revert(IssueCreatedV3 issueCreated)
    {
        _writer.RemoveAll(new WatchersByIssueId(issueCreated.Id), issueCreated);
    }

    public void Revert(IssueArchivedV5 issueArchived)
    {
        // Undoing an archive event drops all of the issue's rows, including the rows its When
        // handler created.
        _writer.RemoveAll(new WatchersByIssueId(issueArchived.Id), issueArchived);  
    }

    public void When(IssueArchivedV5 issueArchived)
    {
        // A null watcher list and an empty one are both treated as having nothing to project.
        if (issueArchived.Watchers == null || issueArchived.Watchers.Any() == false)
        {
            return;
        }

        foreach (var watcher in issueArchived.Watchers)
        {
            _writer.Initialize(
                new IssueWatchersViewById(issueArchived.Id, watcher.WatcherUserId),
                (view, e, comment) =>
                {
                    view.ViewId = IssueWatchersViewById.BuildViewId(e.Id, comment.WatcherUserId).Value;
                    view.IssueId = e.Id.Value;
                    view.WatcherUserId = (string)comment.WatcherUserId;
                    // Uses the watcher's own AddedAt instead of the archive event's time, so the
                    // original added date survives.
                    view.AddedDate = comment.AddedAt;
                },
                issueArchived,
                watcher);
        }
    }

    /// <summary>
    /// Matches exactly one row, by the composite "issueId;watcherUserId" view id.
    /// </summary>
    private class IssueWatchersViewById : IViewByIdSpecification<IssueWatchersView>
    {
        private readonly ViewId _viewId;

        public IssueWatchersViewById(Common.Id<Domain.Issues.Issue> issueId, Common.Id<Domain.Users.User> watcherId)
        {
            _viewId = BuildViewId(issueId, watcherId);
        }

        public static ViewId BuildViewId(Common.Id<Domain.Issues.Issue> issueId, Common.Id<Domain.Users.User> watcherId)
        {
            // Joins the two id values with ";" in issue-then-user order; both this order and the
            // separator must match rows that already exist.
            return new ViewId(string.Join(";", [issueId.Value, watcherId.Value]));
        }

        public System.Linq.Expressions.Expression<Func<IssueWatchersView, bool>> Expression => view => view.ViewId == _viewId.Value;
        public ViewId ViewId => _viewId;
    }

    /// <summary>
    /// Matches all watcher rows of one issue. Expression and Filter hold the same predicate, as an
    /// expression tree and as a delegate, so they must be changed together.
    /// </summary>
    private class WatchersByIssueId : IViewSpecification<IssueWatchersView>
    {
        private readonly Common.Id<Domain.Issues.Issue> _issueId;

        public WatchersByIssueId(Common.Id<Domain.Issues.Issue> issueId)
        {
            _issueId = issueId;
        }

        public System.Linq.Expressions.Expression<Func<IssueWatchersView, bool>> Expression => x => x.IssueId == _issueId.Value;
        public Func<IssueWatchersView, bool> Filter => x => x.IssueId == _issueId.Value;
    }
}
