/*
 * Records a change to a project's membership as three collections of ProjectMemberDto: added
 * members, removed members and current members. The public constructor stores each collection
 * reference as passed, with no null check and no copy.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class ProjectMembersChangedV1 : DomainEvent
{
    /// <summary>
    /// These setters are private rather than protected, unlike those of the other events in this
    /// namespace, so subclasses cannot assign these properties.
    /// </summary>
    public IReadOnlyCollection<ProjectMemberDto> CurrentMembers { get; private set; }
    public IReadOnlyCollection<ProjectMemberDto> NewMembers { get; private set; }
    public IReadOnlyCollection<ProjectMemberDto> RemovedMembers { get; private set; }
    public Id<Project> ProjectId { get; private set; }

    protected ProjectMembersChangedV1()
    {
    }

    /// <summary>
    /// The parameters run new, removed, current, while the properties are declared current, new,
    /// removed. Positional callers must follow the parameter order.
    /// </summary>
    public ProjectMembersChangedV1(Id<Project> projectId, IReadOnlyCollection<ProjectMemberDto> newMembers, IReadOnlyCollection<ProjectMemberDto> removedMembers, IReadOnlyCollection<ProjectMemberDto> currentMembers)
    {
        ProjectId = projectId;
        NewMembers = newMembers;
        RemovedMembers = removedMembers;
        CurrentMembers = currentMembers;
    }

    /// <summary>
    /// As a record, it gives value equality, so two entries with the same MemberId and MemberKind
    /// compare equal, for example two ("u1", kind) entries.
    /// </summary>
    public record ProjectMemberDto(string MemberId, MemberKind MemberKind);
}
