/*
 * Activity entry for a ping received by the current user, tagged YouHaveBeenPinged. It stores the
 * activity id and the pinging user's id, with no issue id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class YouHaveBeenPingedActivity : IIssueActivity
{
    public ActivityType ActivityType => ActivityType.YouHaveBeenPinged;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<User> PingingUserUserId { get; private set; }

    private YouHaveBeenPingedActivity()
    {
    }

    public YouHaveBeenPingedActivity(
        Id<IIssueActivity> id,
        Id<User> pingingUserUserId)
    {
        Id = id;
        PingingUserUserId = pingingUserUserId;
    }
}
