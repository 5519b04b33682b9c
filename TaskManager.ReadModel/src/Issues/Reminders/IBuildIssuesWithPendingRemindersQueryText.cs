/*
 * Returns the query text, as a string, for issues with pending reminders.
 */
namespace TaskManager.ReadModel.Issues.Reminders;

public interface IBuildIssuesWithPendingRemindersQueryText
{
    string GetQueryText();
}
