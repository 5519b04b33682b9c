/*
 * Event-sourced aggregate holding one user's issues management mode and a two-step change.
 * InitializeManagementModeChange records a pending mode, and FinalizeManagementModeChange makes it
 * current. Public methods only validate and pass events to Apply, and the private When handlers
 * are the only code here that sets the properties. IsManagementModeChangePending and
 * PendingManagementMode are set together on request and cleared together on finalize, so only one
 * change can be in flight.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.IssuesManagementModes.Events;
using TaskManager.Domain.IssuesManagementModes.Exceptions;
using TaskManager.Domain.IssuesManagementModes.Providers;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.IssuesManagementModes;

public class IssuesManagementMode : EventSourcedEntity<IssuesManagementMode>, IAggregateRoot, IProvideIssuesManagementMode
{
    public override Id<IssuesManagementMode> Id { get; protected set; }
    
    private Id<User> UserId { get; set; }  
    
    public ManagementMode CurrentManagementMode { get; private set; }
    
    private bool IsManagementModeChangePending { get; set; }
    
    private ManagementMode? PendingManagementMode { get; set; }
    
    public IssuesManagementMode(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }
    
    /// <summary>
    /// New users start in ManagementMode.Simple.
    /// </summary>
    public static IssuesManagementMode CreateDefault(Id<IssuesManagementMode> id, Id<User> userId)
    {
        return new IssuesManagementMode(id, userId, ManagementMode.Simple);
    }
    
    public IssuesManagementMode(Id<IssuesManagementMode> id, Id<User> userId, ManagementMode mode)
    {
        Apply(new IssuesManagementModeCreatedV2(id, userId, mode));
    }

    private void When(IssuesManagementModeCreatedV2 managementModeCreated)
    {
        Id = managementModeCreated.Id;
        UserId = managementModeCreated.UserId;
        CurrentManagementMode = managementModeCreated.Mode;
    }
    
    public void InitializeManagementModeChange(ManagementMode newManagementMode)
    {
        Assert.False<IssuesManagementModeChangeAlreadyPending>(IsManagementModeChangePending, [UserId]);
        // The checks run in order, so a pending change fails first even when the requested mode
        // also equals the current one.
        Assert.True<IssuesManagementModeAlreadySelected>(CurrentManagementMode != newManagementMode, [UserId]);

        Apply(new IssuesManagementModeChangeRequestedV1(Id, UserId, newManagementMode));
    }
    
    private void When(IssuesManagementModeChangeRequestedV1 managementModeChangeRequested)
    {
        IsManagementModeChangePending = true;
        PendingManagementMode = managementModeChangeRequested.RequestedManagementMode;
    }
    
    public void FinalizeManagementModeChange(ManagementMode newManagementMode)
    {
        // For example, with current Simple, Initialize(M) then Finalize(M) succeeds. Finalize(N)
        // with N different from M, or Finalize with no request made, fails with
        // CannotFinishNotPendingIssuesManagementModeChange.
        Assert.ArgumentNotNull<CannotFinishNotPendingIssuesManagementModeChange>(PendingManagementMode, [UserId]);
        Assert.True<CannotFinishNotPendingIssuesManagementModeChange>(
            PendingManagementMode == newManagementMode, [UserId]);

        Apply(new IssuesManagementModeChangedV1(Id, UserId, newManagementMode));
    }

    private void When(IssuesManagementModeChangedV1 managementModeChanged)
    {
        CurrentManagementMode = managementModeChanged.NewManagementMode;
        IsManagementModeChangePending = false;
        PendingManagementMode = null;
    }
}
