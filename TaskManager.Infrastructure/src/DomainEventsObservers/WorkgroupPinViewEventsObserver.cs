/*
 * Keeps a read model of pinned workgroups in step with pin events. Pinning initializes a view
 * keyed by the workgroup id. Unpinning, or reverting a pin, removes that view. Each handler builds
 * a PinByViewId specification and hands it, with the event, to the shared projection writer.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.WorkgroupsOrders.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.WorkgroupsOrders.Views;
using IEvent = TaskManager.EventSourcing.IEvent;

namespace TaskManager.Infrastructure.DomainEventsObservers
{
    public class WorkgroupPinViewEventsObserver : UserDomainEventsObserver<WorkgroupPinViewEventsObserver>
    {
        private readonly MaterializedViewProjectionWriter<WorkgroupPinView> _writer;

        public WorkgroupPinViewEventsObserver(MaterializedViewProjectionWriter<WorkgroupPinView> writer,
            UserProfile userProfile) : base(userProfile)
        {
            _writer = writer;
        }

        public void When(WorkgroupPinnedV1 pinned)
        {
            // The lambda receives the view and the pinned event, and it copies the workgroup id
            // and pin time onto the view.
            _writer.Initialize(new PinByViewId(pinned.WorkgroupId), (view, e) =>
            {
                view.WorkgroupId = e.WorkgroupId.Value;
                view.PinnedAt = e.PinnedAt;
            }, pinned);
        }

        public void Revert(WorkgroupPinnedV1 pinned)
        {
            _writer.Remove(new PinByViewId(pinned.WorkgroupId), pinned);
        }

        public void When(WorkgroupUnpinnedV1 unpinned)
        {
            _writer.Remove(new PinByViewId(unpinned.WorkgroupId), unpinned);
        }

        /// <summary>
        /// The workgroup id is used directly as the view id, so each workgroup maps to a single pin
        /// view id that lookups and removals share.
        /// </summary>
        private class PinByViewId : IViewByIdSpecification<WorkgroupPinView>
        {
            public PinByViewId(Id<Workgroup> workgroupId)
            {
                ViewId = new ViewId(workgroupId.Value);
            }

            public Expression<Func<WorkgroupPinView, bool>> Expression => view => view.WorkgroupId == ViewId.Value;
            public ViewId ViewId { get; }
        }
    }
}
