/*
 * Request body with the non-nullable date and time for the issue reminder.
 */
namespace TaskManager.Client.Api.Issues.Models;

public class SetIssueReminderModel
{
    public DateTime RemindDate { get; set; }
}
