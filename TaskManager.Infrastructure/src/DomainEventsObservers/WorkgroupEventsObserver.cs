/*
 * Projects workgroup domain events into one WorkgroupView per workgroup through the shared
 * projection writer, and hands the current user's invitation-based joins to a queue. Every
 * view-changing handler finds its view with WorkgroupByViewId, which matches on WorkgroupId.
 * Creation must therefore have initialized a workgroup's view before later name, section or avatar
 * updates can reach it. Creation sets the identity, name and color, and both deletion and a
 * reverted creation remove the view.
 */
using System;
using System.Collections.Generic;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Avatars;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Workgroups.Events;
using TaskManager.Domain.Workgroups.Events.WorkgroupCreated;
using TaskManager.Domain.Workgroups.Events.WorkgroupDeleted;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberJoined;
using TaskManager.Domain.Workgroups.Events.WorkgroupNameChanged;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Workgroups.Views;
using TaskManager.Infrastructure.DomainEventsObservers.Workgroups;

namespace TaskManager.Infrastructure.DomainEventsObservers;

/// <summary>
/// The base receives the user profile that the join handler later reads through UserProfile.
/// </summary>
public class WorkgroupEventsObserver : UserDomainEventsObserver<WorkgroupEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<WorkgroupView> _writer;
    private readonly IAvatarsProxy _avatarsProxy;
    /// <summary>
    /// Receives (workgroup id, invitation code) pairs, and only for joins by the current user that
    /// carry an invitation code.
    /// </summary>
    private readonly JoinedWorkgroupsQueue _joinedWorkgroups;

    public WorkgroupEventsObserver(MaterializedViewProjectionWriter<WorkgroupView> writer,
        UserProfile userProfile, IAvatarsProxy avatarsProxy,
        JoinedWorkgroupsQueue joinedWorkgroups) : base(userProfile)
    {
        _writer = writer;
        _avatarsProxy = avatarsProxy;
        _joinedWorkgroups = joinedWorkgroups;
    }
    public void When(WorkgroupCreatedV3 @event)
    {
        _writer.Initialize(new WorkgroupByViewId(@event.Id), (view, e) =>
        {
            view.WorkgroupId = e.Id.Value;
            view.Name = e.Name;
            view.AvatarColor = e.AvatarColor;
            // MarkInitialized is called on the view from inside the initializer, after the
            // identity, name and color are filled.
            _writer.MarkInitialized(view);
        }, @event);
    }

    public void When(WorkgroupNameChangedV1 @event)
    {
        _writer.Update(new WorkgroupByViewId(@event.WorkgroupId), (view, e) =>
        {
            view.Name = e.NewName;
        }, @event);
    }

    public void When(ActiveSectionSelectedV1 @event)
    {
        _writer.Update(new WorkgroupByViewId(@event.WorkgroupId), (view, e) =>
        {
            view.ActiveSectionId = e.SectionId;
        }, @event);
    }

    public void When(CompletedSectionSelectedV1 @event)
    {
        _writer.Update(new WorkgroupByViewId(@event.WorkgroupId), (view, e) =>
        {
            view.CompletedSectionId = e.SectionId;
        }, @event);
    }

    public void When(WorkgroupAvatarPathSetV1 avatarPathSet)
    {
        _writer.Update(new WorkgroupByViewId(avatarPathSet.Id), (view, e) =>
        {
            // The stored path is the proxy's rewrite of the event's path, not the raw value from
            // the event.
            view.AvatarPath = _avatarsProxy.RewriteUrl(e.AvatarPath);
        }, avatarPathSet);
    }

    public void When(WorkgroupDeletedV1 @event)
    {
        _writer.Remove(new WorkgroupByViewId(@event.Id), @event);
    }

    public void When(WorkgroupMemberJoinedV1 @event)
    {
        // Joins by other users, and joins without an invitation code, are ignored. This handler
        // never touches WorkgroupView.
        if (@event.MemberUserId == UserProfile.UserId && @event.InvitationCode is not null)
        {
            _joinedWorkgroups.Enqueue(@event.WorkgroupId, @event.InvitationCode);
        }
    }

    public void Revert(WorkgroupCreatedV3 @event)
    {
        _writer.Remove(new WorkgroupByViewId(@event.Id), @event);
    }

    private class WorkgroupByViewId : EntityIdAsViewIdSpecification<Workgroup, WorkgroupView>
    {
        public WorkgroupByViewId(Id<Workgroup> entityId) : base(entityId)
        {
        }

        /// <summary>
        /// Equality on WorkgroupId lets the writer find the view from the entity id passed to the
        /// constructor.
        /// </summary>
        public override System.Linq.Expressions.Expression<Func<WorkgroupView, bool>> Expression =>
            view => view.WorkgroupId == _entityId.Value;
    }

}
