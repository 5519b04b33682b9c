/*
 * Rewrites stored project events written in older shapes into their current versions as they are
 * read back. The override dispatches on the runtime event type to one private overload per legacy
 * version. Each overload returns a single-element list holding the replacement event, built from
 * the old one's fields with the old event passed as the last constructor argument. Older issue
 * states go through Project.MapState, and the pending flag comes from whether a pending assignee
 * id is present.
 */
using TaskManager.Domain.Projects;
using TaskManager.Domain.Projects.Events;
using TaskManager.Domain.Projects.Events.ProjectIssueStateChanged;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public class ProjectsUpcastingService : EventsUpcastingService<Project>
{
    /// <summary>
    /// Any event type not listed, including the newest versions such as ProjectCreatedV4 or
    /// IssueAttachedToProjectV3, yields null rather than a collection; the id generator goes unused
    /// because no project upcast emits more than one event.
    /// </summary>
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
    {
        return @event switch
        {
            ProjectCreatedV1 v1 => Upcast(v1),
            ProjectCreatedV2 v2 => Upcast(v2),
            ProjectCreatedV3 v3 => Upcast(v3),
            ProjectIssueStateChangedV1 v1 => Upcast(v1),
            IssueAttachedToProjectV1 v1 => Upcast(v1),
            IssueAttachedToProjectV2 v2 => Upcast(v2),
            _ => null
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(
        ProjectIssueStateChangedV1 projectIssueStateChangedV1)
    {
        // The V1 state value is translated through Project.MapState before it is stored in the V2
        // event, while the project and issue ids are copied unchanged.
        var mappedState = Project.MapState(projectIssueStateChangedV1.State);
        return new List<IEvent>
        {
            new ProjectIssueStateChangedV2(
                projectIssueStateChangedV1.ProjectId,
                projectIssueStateChangedV1.IssueId,
                mappedState,
                projectIssueStateChangedV1)
        };
    }

    /// <summary>
    /// Builds the V3 event straight from V1 without passing through V2, so the V1 and V2 overloads
    /// share identical mapping logic.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(
        IssueAttachedToProjectV1 issueAttachedToProjectV1)
    {
        var mappedState = Project.MapState(issueAttachedToProjectV1.IssueState);
        // The flag is derived, not copied: an event with a pending assignee id set gives true, and
        // one with null gives false. Null is placed in the argument slot after the requester id.
        var pending = issueAttachedToProjectV1.IssuePendingAssigneeId.HasValue;
        return new List<IEvent>
        {
            new IssueAttachedToProjectV3(
                issueAttachedToProjectV1.ProjectId,
                issueAttachedToProjectV1.EditorId,
                issueAttachedToProjectV1.ParentIssueId,
                issueAttachedToProjectV1.IssueId,
                issueAttachedToProjectV1.IssueTitle,
                issueAttachedToProjectV1.IssueRequesterId,
                null,
                issueAttachedToProjectV1.IssueAssigneeId,
                issueAttachedToProjectV1.IssuePendingAssigneeId,
                issueAttachedToProjectV1.IssueWorkgroupId,
                mappedState,
                issueAttachedToProjectV1.IssueDueDate,
                issueAttachedToProjectV1.IssueHasHelpRequested,
                pending,
                issueAttachedToProjectV1.SortOrder,
                issueAttachedToProjectV1)
        };
    }

    /// <summary>
    /// Same mapping as the V1 overload: state through MapState, the pending flag from the presence
    /// of a pending assignee id, and null in the slot after the requester id.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(
        IssueAttachedToProjectV2 issueAttachedToProjectV2)
    {
        var mappedState = Project.MapState(issueAttachedToProjectV2.IssueState);
        var pending = issueAttachedToProjectV2.IssuePendingAssigneeId.HasValue;
        return new List<IEvent>
        {
            new IssueAttachedToProjectV3(
                issueAttachedToProjectV2.ProjectId,
                issueAttachedToProjectV2.EditorId,
                issueAttachedToProjectV2.ParentIssueId,
                issueAttachedToProjectV2.IssueId,
                issueAttachedToProjectV2.IssueTitle,
                issueAttachedToProjectV2.IssueRequesterId,
                null,
                issueAttachedToProjectV2.IssueAssigneeId,
                issueAttachedToProjectV2.IssuePendingAssigneeId,
                issueAttachedToProjectV2.IssueWorkgroupId,
                mappedState,
                issueAttachedToProjectV2.IssueDueDate,
                issueAttachedToProjectV2.IssueHasHelpRequested,
                pending,
                issueAttachedToProjectV2.SortOrder,
                issueAttachedToProjectV2)
        };
    }

    /// <summary>
    /// V1 and V2 of the project-created event both jump straight to V4, mapping the issue state and
    /// filling the trailing user-id list with an empty array.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(
        ProjectCreatedV1 projectCreated)
    {
        var mappedState = Project.MapState(projectCreated.IssueState);
        var pending = projectCreated.IssuePendingAssigneeId.HasValue;
        return new List<IEvent>
        {
            new ProjectCreatedV4(
                projectCreated.Id,
                projectCreated.CreatorId,
                projectCreated.IssueId,
                projectCreated.IssueTitle,
                projectCreated.IssueRequesterId,
                projectCreated.IssueAssigneeId,
                projectCreated.IssuePendingAssigneeId,
                projectCreated.IssueWorkgroupId,
                mappedState,
                projectCreated.IssueDueDate,
                projectCreated.IssueHasHelpRequested,
                pending,
                Array.Empty<Common.Id<Domain.Users.User>>(),
                projectCreated)
        };
    }
    
    /// <summary>
    /// The body is identical to the V1 overload, so any change to how V4 is built from older
    /// creations has to be made in all three overloads.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(
        ProjectCreatedV2 projectCreated)
    {
        var mappedState = Project.MapState(projectCreated.IssueState);
        var pending = projectCreated.IssuePendingAssigneeId.HasValue;
        return new List<IEvent>
        {
            new ProjectCreatedV4(
                projectCreated.Id,
                projectCreated.CreatorId,
                projectCreated.IssueId,
                projectCreated.IssueTitle,
                projectCreated.IssueRequesterId,
                projectCreated.IssueAssigneeId,
                projectCreated.IssuePendingAssigneeId,
                projectCreated.IssueWorkgroupId,
                mappedState,
                projectCreated.IssueDueDate,
                projectCreated.IssueHasHelpRequested,
                pending,
                Array.Empty<Common.Id<Domain.Users.User>>(),
                projectCreated)
        };
    }
    
    private IReadOnlyCollection<IEvent> Upcast(
        ProjectCreatedV3 projectCreated)
    {
        
        // Unlike the V1 and V2 overloads, the V3 issue state is copied as it stands without
        // MapState, so V3 events are treated as already holding the current state form.
        var pending = projectCreated.IssuePendingAssigneeId.HasValue;
        return new List<IEvent>
        {
            new ProjectCreatedV4(
                projectCreated.Id,
                projectCreated.CreatorId,
                projectCreated.IssueId,
                projectCreated.IssueTitle,
                projectCreated.IssueRequesterId,
                projectCreated.IssueAssigneeId,
                projectCreated.IssuePendingAssigneeId,
                projectCreated.IssueWorkgroupId,
                projectCreated.IssueState,
                projectCreated.IssueDueDate,
                projectCreated.IssueHasHelpRequested,
                pending,
                Array.Empty<Common.Id<Domain.Users.User>>(),
                projectCreated)
        };
    }
}
