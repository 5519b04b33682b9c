/*
 * Keeps a WorkgroupIssueView link row for each issue-workgroup pair, so one issue can have rows in
 * several workgroups and one workgroup can have many issue rows. Rows are created when a workgroup
 * is attached to an issue or when an issue with a workgroup is archived. They are removed on
 * detach, on workgroup deletion, and on a reverted issue or workgroup creation. Three
 * specifications select rows: a composite view id for single rows, and workgroup id or issue id
 * for bulk removal and updates. Lock and unlock events touch the issue's rows only by bumping
 * Version.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues.Events;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.Issues.Events.IssueLocked;
using TaskManager.Domain.Issues.Events.IssueUnlocked;
using TaskManager.Domain.Issues.Events.WorkgroupAttachedToIssue;
using TaskManager.Domain.Issues.Events.WorkgroupDetachedFromIssue;
using TaskManager.EventSourcing;
using TaskManager.Extensions;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Workgroups.Views;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Workgroups.Events.WorkgroupCreated;
using TaskManager.Domain.Workgroups.Events.WorkgroupDeleted;
using TaskManager.Domain.Issues;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class WorkgroupIssuesEventsObserver : UserDomainEventsObserver<WorkgroupIssuesEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<WorkgroupIssueView> _writer;

    public WorkgroupIssuesEventsObserver(MaterializedViewProjectionWriter<WorkgroupIssueView> writer, UserProfile userProfile) : base(userProfile)
    {
        _writer = writer;
    }

    public void When(IssueArchivedV5 issueArchived)
    {
        // An archived issue without a workgroup has no link to record, so nothing is written.
        if (issueArchived.WorkgroupId == null)
        {
            return;
        }

        _writer.Initialize(new WorkgroupIssueByViewId(issueArchived.WorkgroupId.Value, issueArchived.Id), (view, e) =>
        {
            // Uses the same BuildViewId as the lookup specification, so the stored id matches the
            // one searched for. For example, issue i1 in workgroup w1 gives "i1;w1".
            view.ViewId = WorkgroupIssueByViewId.BuildViewId(issueArchived.Id, issueArchived.WorkgroupId.Value);
            view.WorkgroupId = e.WorkgroupId.Value;
            view.IssueId = e.Id;
        }, issueArchived);
    }
    public void Revert(IssueArchivedV5 issueArchived)
    {
        // Removes the issue's rows across all workgroups, not only the row for the workgroup named
        // in the archive event.
        _writer.RemoveAll(new WorkgroupIssueByIssueId(issueArchived.Id), issueArchived);
    }

    public void When(WorkgroupAttachedToIssueV1 @event)
    {
        _writer.Initialize(new WorkgroupIssueByViewId(@event.WorkgroupId, @event.IssueId),
            (view, e) =>
            {
                view.ViewId = WorkgroupIssueByViewId.BuildViewId(@event.IssueId, @event.WorkgroupId);
                view.WorkgroupId = e.WorkgroupId.Value;
                view.IssueId = e.IssueId;
            }, @event);
    }

    public void When(WorkgroupDetachedFromIssueV1 @event)
    {
        // Only the row for this one pair is removed; the issue's links to other workgroups stay.
        _writer.Remove(new WorkgroupIssueByViewId(@event.WorkgroupId, @event.IssueId), @event);
    }
    public void When(WorkgroupDeletedV1 @event)
    {
        // Selects by workgroup id, so every issue link of the deleted workgroup goes in one call.
        _writer.RemoveAll(new WorkgroupIssueByGroupId(@event.Id), @event);
    }

    public void Revert(IssueCreatedV3 @event)
    {
        _writer.RemoveAll(new WorkgroupIssueByIssueId(@event.Id), @event);
    }

    public void Revert(WorkgroupCreatedV3 @event)
    {
        _writer.RemoveAll(new WorkgroupIssueByGroupId(@event.Id), @event);
    }

    public void When(IssueLockedV1 @event)
    {
        _writer.Update(new WorkgroupIssueByIssueId(@event.IssueId), (view, e) =>
        {
            // Only Version changes. The update selects by issue id, so it can reach the issue's
            // rows in several workgroups.
            view.Version++;
        }, @event);
    }

    public void When(IssueUnlockedV1 @event)
    {
        _writer.Update(new WorkgroupIssueByIssueId(@event.IssueId), (view, e) =>
        {
            view.Version++;
        }, @event);
    }


    private class WorkgroupIssueByViewId : IViewByIdSpecification<WorkgroupIssueView>
    {
        public Expression<Func<WorkgroupIssueView, bool>> Expression => view => view.ViewId == ViewId.Value;
        public ViewId ViewId { get; }

        /// <summary>
        /// Arguments come workgroup first, but BuildViewId puts the issue id first in the resulting
        /// string.
        /// </summary>
        public WorkgroupIssueByViewId(Id<Workgroup> workgroupId, Id<Issue> issueId)
        {
            ViewId = BuildViewId(issueId, workgroupId);
        }

        public static ViewId BuildViewId(Id<Issue> issueId, Id<Workgroup> workgroupId)
        {
            // The format is the issue id, then ";", then the workgroup id. Both the lookup and the
            // initializers depend on this exact format.
            return new ViewId(string.Join(";", issueId.Value, workgroupId.Value));
        }
    }

    private class WorkgroupIssueByGroupId : IViewSpecification<WorkgroupIssueView>
    {
        /// <summary>
        /// Expression and Filter hold the same predicate, one as an expression tree and one as a
        /// delegate, so a change to one must be mirrored in the other.
        /// </summary>
        public Expression<Func<WorkgroupIssueView, bool>> Expression => view => view.WorkgroupId == _workgroupId.Value;

        private readonly Id<Workgroup> _workgroupId;

        public WorkgroupIssueByGroupId(Id<Workgroup> workgroupId)
        {
            _workgroupId = workgroupId;
        }

        public Func<WorkgroupIssueView, bool> Filter => view => view.WorkgroupId == _workgroupId.Value;
    }

    private class WorkgroupIssueByIssueId : IViewSpecification<WorkgroupIssueView>
    {
        /// <summary>
        /// As with the group specification, Expression and Filter must compare the same field.
        /// </summary>
        public Expression<Func<WorkgroupIssueView, bool>> Expression => view => view.IssueId == _issueId.Value;

        private readonly Id<Issue> _issueId;

        public WorkgroupIssueByIssueId(Id<Issue> issueId)
        {
            _issueId = issueId;
        }

        public Func<WorkgroupIssueView, bool> Filter => view => view.IssueId == _issueId.Value;
    }

}
