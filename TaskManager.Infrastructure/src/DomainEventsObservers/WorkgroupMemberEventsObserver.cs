/*
 * Maintains one WorkgroupMemberView per workgroup and member user. Adding and joining both
 * initialize the record under the same composite id, so either event, or both, target a single
 * record for the pair. Removal and virtual-member replacement select rows with a
 * workgroup-plus-user predicate instead of the view id. The revert handlers drop every row of a
 * workgroup. Replacing a virtual member removes the virtual row before initializing the real
 * member's record, with both steps applied for the same event.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Workgroups.Events.WorkgroupCreated;
using TaskManager.Domain.Workgroups.Events.WorkgroupDeleted;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberAdded;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberJoined;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberRemoved;
using TaskManager.Domain.Workgroups.Events.VirtualWorkgroupMemberReplaced;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class WorkgroupMemberEventsObserver : UserDomainEventsObserver<WorkgroupMemberEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<WorkgroupMemberView> _writer;

    public WorkgroupMemberEventsObserver(MaterializedViewProjectionWriter<WorkgroupMemberView> writer, UserProfile userProfile) : base(userProfile)
    {
        _writer = writer;
    }

    public void When(WorkgroupMemberAddedV2 @event)
    {
        _writer.Initialize(new WorkgroupMemberByViewId(@event.WorkgroupId, @event.MemberUserId), (view, e) =>
        {
            view.WorkgroupId = e.WorkgroupId.Value;
            view.MemberUserId = e.MemberUserId.Value;
        }, @event);
    }

    /// <summary>
    /// Uses the same id and fields as an added member, so a member who was both added and joined
    /// maps to one record.
    /// </summary>
    public void When(WorkgroupMemberJoinedV1 @event)
    {
        _writer.Initialize(new WorkgroupMemberByViewId(@event.WorkgroupId, @event.MemberUserId), (view, e) =>
        {
            view.WorkgroupId = e.WorkgroupId.Value;
            view.MemberUserId = e.MemberUserId.Value;
        }, @event);
    }

    public void When(WorkgroupMemberRemovedV2 @event)
    {
        // Matches on the two fields rather than on ViewId, so a row with those values is found
        // whatever its stored id.
        _writer.Remove(new WorkgroupMemberByGroupAndUserId(@event.WorkgroupId, @event.RemovedMemberUserId), @event);
    }

    public void When(VirtualWorkgroupMemberReplacedV1 @event)
    {
        // Remove the old virtual member record
        _writer.Remove(new WorkgroupMemberByGroupAndUserId(@event.WorkgroupId, @event.VirtualMemberUserId), @event);
        
        // Add or update the real member record
        _writer.Initialize(new WorkgroupMemberByViewId(@event.WorkgroupId, @event.RealMemberUserId), (view, e) =>
        {
            view.WorkgroupId = e.WorkgroupId.Value;
            // The member id comes from RealMemberUserId, the same id used to build the
            // specification's ViewId.
            view.MemberUserId = e.RealMemberUserId.Value;
        }, @event);
    }

    public void Revert(WorkgroupDeletedV1 @event)
    {
        // Both reverts use the group-wide specification, removing every member row of the
        // workgroup.
        _writer.RemoveAll(new WorkgroupMemberByGroupId(@event.Id), @event);
    }

    public void Revert(WorkgroupCreatedV3 @event)
    {
        _writer.RemoveAll(new WorkgroupMemberByGroupId(@event.Id), @event);
    }

    private class WorkgroupMemberByViewId : IViewByIdSpecification<WorkgroupMemberView>
    {
        private readonly Id<Workgroup> _workgroupId;
        private readonly Id<User> _memberUserId;

        public WorkgroupMemberByViewId(Id<Workgroup> workgroupId, Id<User> memberUserId)
        {
            _workgroupId = workgroupId;
            _memberUserId = memberUserId;

            // The id is "workgroupId;memberUserId", built from the ids' string conversions, which
            // is the reverse of the issue-link rows' order. For example, w1 and u7 give "w1;u7".
            ViewId = new ViewId(string.Join(";", (string)workgroupId, (string)memberUserId));
        }

        /// <summary>
        /// The predicate compares the two fields; ViewId is exposed separately through
        /// IViewByIdSpecification.
        /// </summary>
        public Expression<Func<WorkgroupMemberView, bool>> Expression => view => view.WorkgroupId == _workgroupId.Value && view.MemberUserId == _memberUserId.Value;

        public ViewId ViewId { get; }
    }

    /// <summary>
    /// Uses the same predicate as the by-view-id specification but carries no ViewId; it serves
    /// removals.
    /// </summary>
    private class WorkgroupMemberByGroupAndUserId : IViewSpecification<WorkgroupMemberView>
    {
        private readonly Id<Workgroup> _workgroupId;
        private readonly Id<User> _memberUserId;

        public WorkgroupMemberByGroupAndUserId(Id<Workgroup> workgroupId, Id<User> memberUserId)
        {
            _workgroupId = workgroupId;
            _memberUserId = memberUserId;
        }

        public Expression<Func<WorkgroupMemberView, bool>> Expression => view => view.WorkgroupId == _workgroupId.Value && view.MemberUserId == _memberUserId.Value;

        public Func<WorkgroupMemberView, bool> Filter => view => view.WorkgroupId == _workgroupId.Value && view.MemberUserId == _memberUserId.Value;
    }

    private class WorkgroupMemberByGroupId : IViewSpecification<WorkgroupMemberView>
    {
        private readonly Id<Workgroup> _workgroupId;

        public WorkgroupMemberByGroupId(Id<Workgroup> workgroupId)
        {
            _workgroupId = workgroupId;
        }

        public Expression<Func<WorkgroupMemberView, bool>> Expression => view => view.WorkgroupId == _workgroupId.Value;
        
        /// <summary>
        /// Filter repeats Expression as a delegate, and the two must stay equal.
        /// </summary>
        public Func<WorkgroupMemberView, bool> Filter => view => view.WorkgroupId == _workgroupId.Value;
    }
}
