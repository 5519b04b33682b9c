/*
 * States of an issue notification, with Unknown as the zero default.
 */
namespace TaskManager.Domain.IssueNotifications;

public enum IssueNotificationState
{
    Unknown = 0,
    Active = 1,
    Hidden = 2,
}
