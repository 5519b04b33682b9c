/*
 * Records a single member, given as a string id and a MemberKind, added to a project. Obsolete
 * points to ProjectMembersChangedV1, and only a protected constructor exists.
 */
using System;
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

[Obsolete("Use ProjectMembersChangedV1 instead")]
public class ProjectMemberAddedV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    public string MemberId { get; protected set; }
    public MemberKind MemberKind { get; protected set; }

    protected ProjectMemberAddedV1()
    {
    }
}
