/*
 * Activity entry for a public ping, tagged UserPingedPublicly. It stores both the pinging and the
 * pinged user ids but no issue id. The constructor copies them unchecked, and private setters keep
 * them fixed.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class UserPingedPubliclyActivity : IIssueActivity
{
    public ActivityType ActivityType => ActivityType.UserPingedPublicly;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<User> PingingUserUserId { get; private set; }
    public Id<User> PingedUserUserId { get; private set; }

    private UserPingedPubliclyActivity()
    {
    }

    public UserPingedPubliclyActivity(Id<IIssueActivity> id, Id<User> pingingUserUserId, Id<User> pingedUserUserId)
    {
        Id = id;
        PingingUserUserId = pingingUserUserId;
        PingedUserUserId = pingedUserUserId;
    }
}
