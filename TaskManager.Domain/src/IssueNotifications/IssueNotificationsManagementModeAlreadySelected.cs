/*
 * Error type, derived from InvalidObjectState, for an issue notifications object whose requested
 * management mode is already selected; the message embeds that object's id.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.IssueNotifications;

public class IssueNotificationsManagementModeAlreadySelected : InvalidObjectState
{
    public IssueNotificationsManagementModeAlreadySelected(Id<IssueNotifications> issueNotificationsId) : base(
        $"Requested issues management mode already selected for issue notifications {issueNotificationsId}")
    {
        
    }
}
