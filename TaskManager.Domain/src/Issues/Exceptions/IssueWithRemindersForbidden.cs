/*
 * Invalid-operation error with a fixed message requiring an issue that has no reminders.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueWithRemindersForbidden : InvalidOperation
{
    public IssueWithRemindersForbidden()
        : base("Issue without reminders required")
    {
    }
}
