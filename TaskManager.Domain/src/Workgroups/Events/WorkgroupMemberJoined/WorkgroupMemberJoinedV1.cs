/*
 * Carries a user joining a workgroup through an invitation, keeping the invitation's identifier
 * and code as plain strings, not typed Id values.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupMemberJoined;

public class WorkgroupMemberJoinedV1 : DomainEvent
{
    protected WorkgroupMemberJoinedV1() { }
    
    /// <summary>
    /// Records no editor, unlike the added and removed member events, and stores the strings
    /// unchanged.
    /// </summary>
    public WorkgroupMemberJoinedV1(Id<Workgroup> workgroupId, Id<User> memberUserId, string invitationId, string invitationCode)
    {
        WorkgroupId = workgroupId;
        MemberUserId = memberUserId;
        InvitationId = invitationId;
        InvitationCode = invitationCode;
    }
    
    public string InvitationId { get; protected set; }
    public string InvitationCode { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> MemberUserId { get; protected set; }
}
