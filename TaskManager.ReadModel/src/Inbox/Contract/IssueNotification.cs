/*
 * Links a notification id to an issue id.
 */
namespace TaskManager.ReadModel.Inbox.Contract;

public class IssueNotification
{
    public string Id { get; set; }
    public string IssueId { get; set; }
}
