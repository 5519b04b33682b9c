/*
 * Keeps three projections in step with an issue's list assignments: the IssueListsAssignationsView
 * with the main list and when it was attached, the per-list IssueOrderListItemView rows, and the
 * CurrentList of the lifecycle monitor view shared with IssueLifecycleMonitorEventsObserver. In
 * both assignment handlers the main list is the first assigned name, or an empty string when there
 * is none. Lists the issue leaves or joins are reported to the ITrackIssueTransferBetweenLists
 * tracker. A time-based delay set by the current user restarts the attachment time.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.Issues.Events.DelaySet;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.Common.ReadModel;
using System.Linq.Expressions;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueListsAssignationsObserver : UserDomainEventsObserver<IssueListsAssignationsObserver>
{
    readonly MaterializedViewProjectionWriter<IssueListsAssignationsView> _writer;
    readonly MaterializedViewProjectionWriter<IssueOrderListItemView> _issuesOrderWriter;
    readonly MaterializedViewProjectionWriter<IssuesLifecycleMonitorView> _lifecycleMonitorWriter;
    /// <summary>
    /// The tracker receives one call for each list the issue leaves or joins in an update, and one
    /// call for the first list of an archived assignment.
    /// </summary>
    readonly ITrackIssueTransferBetweenLists _issueTransferBetweenListsTracker;

    public IssueListsAssignationsObserver(
        UserProfile userProfile,
        ITrackIssueTransferBetweenLists issueTransferBetweenListsTracker,
        MaterializedViewProjectionWriter<IssueListsAssignationsView> writer,
        MaterializedViewProjectionWriter<IssueOrderListItemView> issuesOrderWriter,
        MaterializedViewProjectionWriter<IssuesLifecycleMonitorView> lifecycleMonitorWriter)
        : base(userProfile)
    {
        _writer = writer;
        _issuesOrderWriter = issuesOrderWriter;
        _lifecycleMonitorWriter = lifecycleMonitorWriter;
        _issueTransferBetweenListsTracker = issueTransferBetweenListsTracker;
    }

    public void When(IssueListsAssignationUpdatedV2 assignationChanged)
    {
        // Example: old lists ["A","B"] and new lists ["A","C"] give currentList "A" and
        // oldListName "A"; an empty new list gives an empty string.
        string? currentList = assignationChanged.NewListNames.FirstOrDefault() ?? string.Empty;
        string? oldListName = assignationChanged.OldListNames.FirstOrDefault() ?? string.Empty;
        // Only a change of the first list counts as a move. In the example mainListChanged is
        // false, so ListAttachedAt keeps its old value even though membership changed.
        bool mainListChanged = currentList != oldListName;

        _writer.Initialize(
            IssueListsAssignationsViews.By.ViewId(assignationChanged.IssueId),
            (view, e) =>
            {
                view.IssueId = assignationChanged.IssueId;
                view.ListName = currentList;
                if (mainListChanged)
                {
                    view.ListAttachedAt = assignationChanged.OccuredAt;
                }
                view.IsInitialized = true;
            },
            assignationChanged);

        Id<Issue> issueId = assignationChanged.IssueId;

        // Except returns the distinct old names that are absent from the new set. In the example
        // that is ["B"], so the tracker hears of the removal from B and B's order row for this
        // issue is deleted.
        List<string> oldListNames = assignationChanged.OldListNames.Except(assignationChanged.NewListNames).ToList();

        foreach (var oldListName1 in oldListNames)
        {
            _issueTransferBetweenListsTracker.IssueRemovedFromList(oldListName1, issueId);

            _issuesOrderWriter.Remove(
                new IssueOrderListItemViewByListNameAndIssueId(oldListName1, issueId),
                assignationChanged);
        }

        // In the example this is ["C"]. Joining a list only notifies the tracker; this handler
        // creates no order row.
        List<string> newListNames = assignationChanged.NewListNames.Except(assignationChanged.OldListNames).ToList();

        foreach (var newListName in newListNames)
        {
            _issueTransferBetweenListsTracker.IssueAddedToList(newListName, issueId);
        }

        _lifecycleMonitorWriter.SetSingle(
            IssuesLifecycleMonitorViews.By.ViewId(issueId),
            (view, e) =>
            {
                view.IssueId = issueId;
                view.CurrentList = currentList;
            },
            assignationChanged);
    }

    public void When(IssueListsAssignationArchivedV3 issueListsAssignationArchived)
    {
        // The id is held as a string here and cast back to Id<Issue> for the tracker call and the
        // monitor spec.
        string issueId = issueListsAssignationArchived.IssueId;

        _writer.Initialize(
            IssueListsAssignationsViews.By.ViewId(issueListsAssignationArchived.IssueId),
            (view, e) =>
            {
                view.IssueId = e.IssueId;
                view.ListName = e.AssignedLists.FirstOrDefault() ?? string.Empty;
                view.ListAttachedAt = e.LastChangeDate;
                view.IsInitialized = true;
            },
            issueListsAssignationArchived);

        // Only the first assigned list is reported. When no lists are assigned, the empty string
        // is reported.
        _issueTransferBetweenListsTracker.IssueAddedToList(
            issueListsAssignationArchived.AssignedLists.FirstOrDefault() ?? string.Empty, (Id<Issue>)issueId);

        _lifecycleMonitorWriter.SetSingle(
            IssuesLifecycleMonitorViews.By.ViewId((Id<Issue>)issueId),
            (view, e) =>
            {
                view.IssueId = e.IssueId;
                view.CurrentList = e.AssignedLists.FirstOrDefault() ?? string.Empty;
            },
            issueListsAssignationArchived);
    }

    public void When(DelaySetV1 delaySet)
    {
        // Delays set by other collaborators leave this user's projection unchanged.
        if (UserProfile.UserId != delaySet.CollaboratorId)
            return;

        // Only a time-based delay moves ListAttachedAt, to the event's time. Any other delay kind
        // changes nothing.
        if (delaySet.Delay is TimeBasedDelay)
        {
            _writer.SetSingle(
                IssueListsAssignationsViews.By.ViewId(delaySet.IssueId),
                (view, e) =>
                {
                    view.IssueId = e.IssueId.Value;

                    view.ListAttachedAt = e.OccuredAt;
                },
                delaySet);
        }
    }

    /// <summary>
    /// Matches the order row for one issue in one list. Filter compiles Expression anew on each
    /// access, so in-memory filtering and expression-based queries apply the same condition.
    /// </summary>
    class IssueOrderListItemViewByListNameAndIssueId(string listName, Id<Issue> issueId)
    : IViewSpecification<IssueOrderListItemView>
    {
        readonly string _listName = listName;
        readonly Id<Issue> _issueId = issueId;

        public Expression<Func<IssueOrderListItemView, bool>> Expression
            => view => view.ListName == _listName && view.IssueId == _issueId.Value;

        public Func<IssueOrderListItemView, bool> Filter
            => Expression.Compile();
    }
}
