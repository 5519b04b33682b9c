/*
 * An activity entry in an issue's activity stream, stamped with the time it occurred and
 * optionally tied to the single user it is addressed to.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities;

public class ActivityStreamItem
{
    /// <summary>
    /// Null marks a shared entry, as built by Shared; Private always sets it.
    /// </summary>
    public Id<User>? RecipientUserId { get; private set; }
    public IIssueActivity Activity { get; private set; }
    public DateTime Time { get; set; }

    protected ActivityStreamItem(Id<User>? recipientUserId, IIssueActivity activity, DateTime time)
    {
        RecipientUserId = recipientUserId;
        Activity = activity;
        Time = time;
    }

    protected ActivityStreamItem() { }

    public static ActivityStreamItem Private(Id<User> recipientUserId, IIssueActivity activity, DateTime time) => new ActivityStreamItem(recipientUserId, activity, time);
    public static ActivityStreamItem Shared(IIssueActivity activity, DateTime time) => new ActivityStreamItem(null, activity, time);
}
