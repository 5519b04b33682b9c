/*
 * Activity entry for an activated reminder, tagged ReminderActivated. It carries only its activity
 * id and no issue or user.
 */
using TaskManager.Common;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class ReminderActivatedActivity : IIssueActivity
{
    public ActivityType ActivityType => ActivityType.ReminderActivated;
    public Id<IIssueActivity> Id { get; private set; }

    private ReminderActivatedActivity()
    {
    }

    public ReminderActivatedActivity(Id<IIssueActivity> id)
    {
        Id = id;
    }
}
