/*
 * Activity entry for a ping sent by the current user, tagged PingedByYou. It stores the activity
 * id and the pinged user's id, with no issue id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class PingedByYouActivity : IIssueActivity
{
    public ActivityType ActivityType => ActivityType.PingedByYou;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<User> PingedUserUserId { get; private set; }

    private PingedByYouActivity()
    {
    }

    public PingedByYouActivity(Id<IIssueActivity> id, Id<User> pingedUserUserId)
    {
        Id = id;
        PingedUserUserId = pingedUserUserId;
    }
}
