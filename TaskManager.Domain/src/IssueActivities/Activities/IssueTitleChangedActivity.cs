/*
 * Activity entry for a title change, tagged IssueTitleChanged. It is the only issue activity here
 * that carries text: the title before the change and the title after it. Private setters keep
 * every value fixed once constructed.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class IssueTitleChangedActivity : IUserTriggeredIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueTitleChanged;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public string OldTitle { get; private set; }
    public string NewTitle { get; private set; }

    private IssueTitleChangedActivity()
    {
    }

    /// <summary>
    /// The titles are stored as given. There is no null check and no comparison, so identical old
    /// and new titles are accepted.
    /// </summary>
    public IssueTitleChangedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId, string oldTitle, string newTitle)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        OldTitle = oldTitle;
        NewTitle = newTitle;
    }
}
