/*
 * Activity entry for a repeated issue, tagged IssueRepeated. It implements only IIssueActivity, so
 * it carries no editor id, just the activity and issue ids.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class IssueRepeatedActivity : IIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueRepeated;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }

    private IssueRepeatedActivity()
    {
    }

    public IssueRepeatedActivity(Id<IIssueActivity> id, Id<Issue> issueId)
    {
        Id = id;
        IssueId = issueId;
    }
}
