/*
 * Maintains, per workgroup, a popularity record of when the current user last created the
 * workgroup or attached it to an issue. The record is removed when that user deletes the
 * workgroup. Apply screens each incoming event and forwards to the base observer only actions
 * performed by the profile's user. The When handlers then write through the materialized view
 * writer, keyed by workgroup id.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues.Events.WorkgroupAttachedToIssue;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Workgroups.Events.WorkgroupCreated;
using TaskManager.Domain.Workgroups.Events.WorkgroupDeleted;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class WorkgroupsPopularityRankEventsObserver : UserDomainEventsObserver<WorkgroupsPopularityRankEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<WorkgroupPopularityRankView> _writer;
    
    public WorkgroupsPopularityRankEventsObserver(
        MaterializedViewProjectionWriter<WorkgroupPopularityRankView> writer,
        UserProfile userProfile) : base(userProfile)
    {
        _writer = writer;
    }

    public void When(WorkgroupAttachedToIssueV1 workgroupAttached)
    {
        var id = workgroupAttached.WorkgroupId;
        // Attaching and creating both call Initialize with the same workgroup key and set
        // LastUsageDate to the event time, so either event produces a record of the same shape.
        _writer.Initialize(
            new WorkgroupPopularityRankByViewId(id),
            (view, e) =>
            {
                view.WorkgroupId = e.WorkgroupId.Value;
                view.LastUsageDate = e.OccuredAt;
            }, workgroupAttached);
    }

    public void When(WorkgroupCreatedV3 workgroupCreated)
    {
        var id = workgroupCreated.Id;
        _writer.Initialize(
            new WorkgroupPopularityRankByViewId(id),
            (view, e) =>
            {
                view.WorkgroupId = e.Id.Value;
                view.LastUsageDate = e.OccuredAt;
            }, workgroupCreated);
    }

    public void When(WorkgroupDeletedV1 workgroupDeleted)
    {
        var id = workgroupDeleted.Id;
        _writer.Remove(new WorkgroupPopularityRankByViewId(id), workgroupDeleted);
    }

    public override void Apply(IEvent @event, EventOrigin origin)
    {
        // Events from other users are dropped here, so each record reflects only this profile's
        // own actions.
        if (IsUserOwnAction(@event))
        {
            base.Apply(@event, origin);
        }
    }

    private bool IsUserOwnAction(IEvent @event)
    {
        // Each supported event names its actor in a different property. Any other event type maps
        // to false and never reaches base.Apply from here.
        return @event switch
        {
            WorkgroupAttachedToIssueV1 e => e.RequesterId == UserProfile.UserId,
            WorkgroupCreatedV3 e => e.CreatorId == UserProfile.UserId,
            WorkgroupDeletedV1 e => e.EditorId == UserProfile.UserId,
            _ => false
        };
    }

    /// <summary>
    /// Keeps the base entity-id key and replaces only the predicate, which matches on WorkgroupId
    /// through the base's _entityId field.
    /// </summary>
    private class WorkgroupPopularityRankByViewId : EntityIdAsViewIdSpecification<Workgroup, WorkgroupPopularityRankView>
    {
        public WorkgroupPopularityRankByViewId(Id<Workgroup> entityId) : base(entityId)
        {
        }
        
        public override Expression<Func<WorkgroupPopularityRankView, bool>> Expression
            => view => view.WorkgroupId == _entityId.Value;
    }
}
