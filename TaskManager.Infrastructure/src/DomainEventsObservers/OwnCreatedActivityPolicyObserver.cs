/*
 * Watches appended shared and private issue activities. When the activity is user-triggered and
 * its editor is the current user, it sends an ActivitiesSeen command for that issue and user,
 * dated at the event's time. The command goes through a dispatcher built for the user profile and
 * the specific event. Every other event type and every other editor is ignored.
 */
using TaskManager.Application;
using TaskManager.Application.Issues;
using TaskManager.Common.Extensions.Task;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.IssueActivities.Events;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers.Policies;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

/// <summary>
/// When user creates a new activity, we mark it immediately as seen.
/// </summary>
public class OwnCreatedActivityPolicyObserver : LocalChangesBasedPolicyEventsObserver<OwnCreatedActivityPolicyObserver>
{
    /// <summary>
    /// Builds a separate command dispatcher for each triggering event.
    /// </summary>
    private readonly IBuildLocalPolicyCommandsDispatcher _commandsDispatcherBuilder;

    public OwnCreatedActivityPolicyObserver(UserProfile userProfile, IViewRepositoryOptions viewRepositoryOptions, IBuildLocalPolicyCommandsDispatcher commandsDispatcherBuilder)
        : base(userProfile, viewRepositoryOptions)
    {
        _commandsDispatcherBuilder = commandsDispatcherBuilder;
    }

    protected override void When(IEvent @event, EventOrigin origin)
    {
        // Both activity events carry an activity and an issue id and are handled the same way; any
        // other event does nothing.
        switch (@event)
        {
            case SharedActivityAppendedV1 e:
                MarkOwnActivityAsSeen(e.Activity, e.IssueId, e);
                break;
            case PrivateActivityAppendedV1 e:
                MarkOwnActivityAsSeen(e.Activity, e.IssueId, e);
                break;
        }
    }

    private void MarkOwnActivityAsSeen(IIssueActivity activity, Common.Id<Domain.Issues.Issue> issueId, EventSourcing.Events.IDomainEvent @event)
    {
        // Activities that are not user-triggered, and those edited by someone else, are left as
        // they are.
        if (activity is not IUserTriggeredIssueActivity userTriggeredActivity ||
            userTriggeredActivity.EditorUserId != UserProfile.UserId)
        {
            return;
        }

        var commandDispatcher = _commandsDispatcherBuilder.BuildForEvent(UserProfile, @event);
        
        // The send is not awaited, so this method returns before the command completes.
        commandDispatcher.SendAsync(
            new ActivitiesSeen(true)
            {
                ActivitiesSeenAt = @event.OccuredAt,
                IssueId = issueId,
                UserId = userTriggeredActivity.EditorUserId
            }).FireAndForget();
    }
}
