using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public partial class IssueListsAssignationUpcastingService
{
    /// <summary>
    /// V1 had no management mode, so it gets ManagementMode.Advanced, the default; V1 and V2 had no
    /// lock, and no version before V4 had a cycle.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueListsAssignationCreatedV1 assignationCreated)
    {
        return new IEvent[]
        {
            new IssueListsAssignationCreatedV4(assignationCreated.Id, assignationCreated.IssueId,
                assignationCreated.OwnerId, ManagementMode.Advanced, null, null, assignationCreated)
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(IssueListsAssignationCreatedV2 assignationCreated)
    {
        return new IEvent[]
        {
            new IssueListsAssignationCreatedV4(assignationCreated.Id, assignationCreated.IssueId,
                assignationCreated.OwnerId, assignationCreated.Mode, null, null, assignationCreated)
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(IssueListsAssignationCreatedV3 assignationCreated)
    {
        return new IEvent[]
        {
            new IssueListsAssignationCreatedV4(assignationCreated.Id, assignationCreated.IssueId,
                assignationCreated.OwnerId, assignationCreated.Mode, assignationCreated.Lock, null, assignationCreated)
        };
    }

    /// <summary>
    /// V2 drops the MarkedAsNewThing flag; the other fields are copied.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueListAssignationUnlockedV1 listAssignationUnlocked)
    {
        return new IEvent[]
        {
            new IssueListAssignationUnlockedV2(listAssignationUnlocked.Id, listAssignationUnlocked.IssueId,
                listAssignationUnlocked.LockedBy, listAssignationUnlocked.Lock, listAssignationUnlocked)
        };
    }

    /// <summary>
    /// Drops the version from an old change id, e.g. "IssueMovedV2.17.abc" becomes "IssueMoved.17.abc";
    /// ids in another form are kept.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueChangeProcessedV1 changeProcessed)
    {
        var match = _oldChangeIdRegex.Match(changeProcessed.ChangeId);
        var changeId = match.Success
            ? $"{match.Groups["eventName"].Value}.{match.Groups["eventId"].Value}.{match.Groups["correlationId"].Value}"
            : changeProcessed.ChangeId;
        return new IEvent[]
        {
            new IssueChangeProcessedV2(changeProcessed.Id, changeId, changeProcessed)
        };
    }
}
