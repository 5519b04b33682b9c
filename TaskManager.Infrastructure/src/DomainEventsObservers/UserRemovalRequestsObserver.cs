/*
 * Projects user removal request events into UserRemovalRequestsView rows keyed by the request id.
 * Only events whose removing user is the current profile's user are applied. A request event
 * initializes the row with the user id and request time. An acknowledgment event updates the same
 * row with its acknowledgment time. RequestViewById gives the writer both the view id and the
 * lookup expression.
 */
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.UserRemovals.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.UserRemovals.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class UserRemovalRequestsObserver(UserProfile userProfile, MaterializedViewProjectionWriter<UserRemovalRequestsView> writer)
    : UserDomainEventsObserver<UserRemovalRequestsObserver>(userProfile)
{
    public void When(UserRemovalRequestedV1 userRemovalRequested)
    {
        // Events for other users return early, so this observer only builds rows for its own
        // profile's user.
        if (userRemovalRequested.RemovingUserId != UserProfile.UserId) return;

        writer.Initialize(new RequestViewById(userRemovalRequested.RequestId),
            (view, e) =>
            {
                view.RequestId = e.RequestId;
                view.UserId = e.RemovingUserId.Value;
                view.RequestedAt = e.RemovalRequestedAt;
            }, userRemovalRequested);
    }

    public void When(UserRemovalRequestAcknowledgedV1 userRemovalRequestAcknowledged)
    {
        if (userRemovalRequestAcknowledged.RemovingUserId != UserProfile.UserId) return;

        // Update rather than Initialize, so the acknowledgment targets the row keyed by the same
        // request id. RequestId and UserId are written again alongside AcknowledgedAt.
        writer.Update(new RequestViewById(userRemovalRequestAcknowledged.RequestId),
            (view, e) =>
            {
                view.RequestId = e.RequestId;
                view.UserId = e.RemovingUserId.Value;
                view.AcknowledgedAt = e.OccuredAt;
            }, userRemovalRequestAcknowledged);
    }

    private class RequestViewById : IViewByIdSpecification<UserRemovalRequestsView>
    {
        private readonly string _requestId;

        public RequestViewById(string requestId)
        {
            _requestId = requestId;

            // The view id is the raw request id string, so ViewId and Expression both identify the
            // same row.
            ViewId = new ViewId(_requestId);
        }

        public Expression<Func<UserRemovalRequestsView, bool>> Expression =>
            view => view.RequestId == _requestId;

        public ViewId ViewId { get; }
    }
}
