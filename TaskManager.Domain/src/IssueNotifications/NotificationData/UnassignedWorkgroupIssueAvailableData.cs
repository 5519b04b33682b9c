/*
 * Builds and reads the data of a notification that an unassigned workgroup issue is available: the
 * workgroup, the assignee invitation and the inviter. Build writes the three id values under fixed
 * keys. Parse reads each one back independently with GetIdProperty, so a missing or non-string
 * entry leaves only that property null.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class UnassignedWorkgroupIssueAvailableData
{
    public Id<Workgroup>? WorkgroupId { get; private set;}
    public Id<IssueAssigneeInvitation>? AssigneeInvitationId { get; private set; }
    public Id<User>? InviterUserId { get; private set; }

    private UnassignedWorkgroupIssueAvailableData() {}

    /// <summary>
    /// These keys must match the ones Parse reads, or stored data will no longer parse.
    /// </summary>
    public static IReadOnlyDictionary<string, object> Build(Id<Workgroup> workgroupId, Id<IssueAssigneeInvitation> invitationId, Id<User> inviterId)
    {
        return new Dictionary<string, object>
        {
            ["workgroupId"] = workgroupId.Value,
            ["assigneeInvitationId"] = invitationId.Value,
            ["inviterUserId"] = inviterId.Value
        };
    }

    public static UnassignedWorkgroupIssueAvailableData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new UnassignedWorkgroupIssueAvailableData
        {
            WorkgroupId = data.GetIdProperty<Workgroup>("workgroupId"),
            AssigneeInvitationId = data.GetIdProperty<IssueAssigneeInvitation>("assigneeInvitationId"),
            InviterUserId = data.GetIdProperty<User>("inviterUserId")
        };
    }
}
