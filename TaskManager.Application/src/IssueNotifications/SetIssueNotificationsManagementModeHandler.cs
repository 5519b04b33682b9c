using System;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueNotifications;

/// <summary>
/// Handler for SetIssueNotificationsManagementMode command. Left for backward compatibility
/// </summary>
[Obsolete("Left for backward compatibility")]
public class SetIssueNotificationsManagementModeHandler : IHandleCommand<SetIssueNotificationsManagementMode>
{
    /// <summary>
    /// This does nothing on purpose, so stored or queued commands of this type still find a handler
    /// and complete without changes.
    /// </summary>
    public void Handle(SetIssueNotificationsManagementMode command)
    {
        // No-op handler for backward compatibility
    }
}
