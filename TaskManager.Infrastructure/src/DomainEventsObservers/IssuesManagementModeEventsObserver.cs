/*
 * Keeps one IssuesManagementModeView per user, holding the current management mode and any pending
 * change request. Creation sets the mode and marks no change as pending. A change request sets the
 * pending flag and the requested mode, and a completed change moves the new mode into the current
 * mode and clears both pending fields. Rows are found by the nested specification, which matches
 * OwnerUserId against the event's user id. Modes are stored as enum names through ToString.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.IssuesManagementModes.Events;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.IssuesManagementModes.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssuesManagementModeEventsObserver : UserDomainEventsObserver<IssuesManagementModeEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<IssuesManagementModeView> _writer;
    private readonly ICreateMaterializedViewChangeSource _changeSourceFactory;

    public IssuesManagementModeEventsObserver(UserProfile userProfile,
        MaterializedViewProjectionWriter<IssuesManagementModeView> writer,
        ICreateMaterializedViewChangeSource changeSourceFactory) : base(userProfile)
    {
        _writer = writer;
        _changeSourceFactory = changeSourceFactory;
    }


    /// <summary>
    /// Creation is the only handler here that passes a change source, and it marks the write as
    /// external.
    /// </summary>
    public void When(IssuesManagementModeCreatedV2 managementModeCreated)
    {
        _writer.Initialize(
            spec: new IssuesManagementModeByViewId(managementModeCreated.UserId),
            applyEvent: (view, e) =>
            {
                view.CurrentManagementMode = e.Mode.ToString();
                view.IsManagementModeChangePending = false;
            },
            storedEvent: managementModeCreated,
            changeSource: _changeSourceFactory.CreateExternalChangeSource());
    }

    /// <summary>
    /// Reverting creation removes the user's row entirely instead of resetting its fields.
    /// </summary>
    public void Revert(IssuesManagementModeCreatedV2 managementModeCreated)
    {
        _writer.Remove(new IssuesManagementModeByViewId(managementModeCreated.UserId), managementModeCreated);
    }

    public void When(IssuesManagementModeChangeRequestedV1 managementModeChangeRequested)
    {
        _writer.Update(
            spec: new IssuesManagementModeByViewId(managementModeChangeRequested.UserId),
            applyEvent: (view, e) =>
            {
                // CurrentManagementMode is left alone, so until the change event arrives the view
                // shows the old mode next to the pending one.
                view.IsManagementModeChangePending = true;
                view.PendingManagementMode = e.RequestedManagementMode.ToString();
            },
            storedEvent: managementModeChangeRequested);
    }

    public void When(IssuesManagementModeChangedV1 managementModeChanged)
    {
        _writer.Update(
            spec: new IssuesManagementModeByViewId(managementModeChanged.UserId),
            applyEvent: (view, e) =>
            {
                view.CurrentManagementMode = e.NewManagementMode.ToString();
                // The flag and PendingManagementMode are cleared together so the view never
                // reports a pending change without a mode, or a mode without the flag.
                view.IsManagementModeChangePending = false;
                view.PendingManagementMode = null;
            },
            storedEvent: managementModeChanged);
    }

    /// <summary>
    /// Only Expression is overridden; it compares the view's OwnerUserId with the user id given to
    /// the base constructor, which the base holds as _entityId.
    /// </summary>
    class IssuesManagementModeByViewId : EntityIdAsViewIdSpecification<User, IssuesManagementModeView>
    {
        public IssuesManagementModeByViewId(Id<User> entityId) : base(entityId)
        {
        }

        public override Expression<Func<IssuesManagementModeView, bool>> Expression =>
            view => view.OwnerUserId == _entityId.Value;
    }
}
