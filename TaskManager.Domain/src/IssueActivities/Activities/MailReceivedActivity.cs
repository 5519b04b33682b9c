/*
 * Activity entry for received mail, tagged MailReceived. It holds only its own activity id, with
 * no issue or user id.
 */
using TaskManager.Common;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class MailReceivedActivity : IIssueActivity
{
    public ActivityType ActivityType => ActivityType.MailReceived;
    public Id<IIssueActivity> Id { get; private set; }

    private MailReceivedActivity()
    {
    }

    public MailReceivedActivity(Id<IIssueActivity> id)
    {
        Id = id;
    }
}
