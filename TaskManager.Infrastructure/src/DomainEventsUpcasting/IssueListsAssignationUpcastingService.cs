/*
 * Rewrites stored issue-lists-assignation events into newer versions as they are read. The
 * overridden Upcast picks a typed overload by event type and returns null for any other event. An
 * updated V1 becomes an updated V2 with the same fields. Archived V1 and V2 both become an
 * archived V3, whose fields are gathered into one archive data object. Each produced event is
 * created with the original as its source event.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public partial class IssueListsAssignationUpcastingService : EventsUpcastingService<IssueListsAssignation>
{
    /// <summary>
    /// Splits an old change id into event name, version, numeric event id and correlation id. The
    /// lazy name group stops at the first V that is followed by digits, a dot, digits and a dot.
    /// For example, IssueChangeProcessedV1.42.abc gives name IssueChangeProcessed, version 1, id 42
    /// and correlation abc. The correlation part may be empty.
    /// </summary>
    private static readonly Regex _oldChangeIdRegex = new Regex("^(?<eventName>.+?)V(?<eventVersion>\\d+)\\.(?<eventId>\\d+)\\.(?<correlationId>.*)$", RegexOptions.Compiled);

    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
    {
        return @event switch
        {
            IssueListsAssignationUpdatedV1 assignationUpdated => Upcast(assignationUpdated),
            IssueListsAssignationCreatedV1 assignationCreated => Upcast(assignationCreated),
            IssueListsAssignationCreatedV2 assignationCreated => Upcast(assignationCreated),
            IssueListsAssignationCreatedV3 assignationCreated => Upcast(assignationCreated),
            IssueListAssignationUnlockedV1 listAssignationUnlocked => Upcast(listAssignationUnlocked),
            IssueChangeProcessedV1 changeProcessed => Upcast(changeProcessed),
            IssueListsAssignationArchivedV1 issueListsAssignationArchived => Upcast(issueListsAssignationArchived),
            IssueListsAssignationArchivedV2 issueListsAssignationArchived => Upcast(issueListsAssignationArchived),
            _ => null
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(IssueListsAssignationUpdatedV1 assignationUpdated)
    {
        // V2 takes the same id, issue, old and new list names, changes and time as V1, so no value
        // is derived here.
        return new IssueListsAssignationUpdatedV2[]
        {
            new IssueListsAssignationUpdatedV2(
                id: assignationUpdated.Id,
                issueId: assignationUpdated.IssueId,
                oldListNames: assignationUpdated.OldListNames,
                newListNames: assignationUpdated.NewListNames,
                assignationChanges: assignationUpdated.AssignationChanges,
                occuredAt: assignationUpdated.OccuredAt,
                sourceEvent: assignationUpdated
            )
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(IssueListsAssignationArchivedV1 issueListsAssignationArchived)
    {
        // The project lock is read from the nested ListAssignationData rather than from a
        // top-level member; everything else maps by name into the archive data.
        var archiveData = new IssueListsAssignationArchiveData(
            listsAssignationId: issueListsAssignationArchived.Id,
            issueId: issueListsAssignationArchived.IssueId,
            ownerUserId: issueListsAssignationArchived.OwnerUserId,
            assignedLists: issueListsAssignationArchived.AssignedLists,
            lastChangeDate: issueListsAssignationArchived.LastChangeDate,
            alreadyDisposedLocks: issueListsAssignationArchived.AlreadyDisposedLocks,
            projectLock: issueListsAssignationArchived.ListAssignationData.ProjectLock,
            version: issueListsAssignationArchived.Version
        );
        
        // V3 takes the original event as its second, positional argument.
        return new IssueListsAssignationArchivedV3[]
        {
            new IssueListsAssignationArchivedV3(
                data: archiveData,
                issueListsAssignationArchived
            )
        };
    }
    
    private IReadOnlyCollection<IEvent> Upcast(IssueListsAssignationArchivedV2 issueListsAssignationArchived)
    {
        // Same mapping as for V1, since V2 exposes the same members, including the nested project
        // lock.
        var archiveData = new IssueListsAssignationArchiveData(
            listsAssignationId: issueListsAssignationArchived.Id,
            issueId: issueListsAssignationArchived.IssueId,
            ownerUserId: issueListsAssignationArchived.OwnerUserId,
            assignedLists: issueListsAssignationArchived.AssignedLists,
            lastChangeDate: issueListsAssignationArchived.LastChangeDate,
            alreadyDisposedLocks: issueListsAssignationArchived.AlreadyDisposedLocks,
            projectLock: issueListsAssignationArchived.ListAssignationData.ProjectLock,
            version: issueListsAssignationArchived.Version
        );
        
        return new IssueListsAssignationArchivedV3[]
        {
            new IssueListsAssignationArchivedV3(
                data: archiveData,
                issueListsAssignationArchived
            )
        };
    }
}
