/*
 * Watches issue events that affect the current user's work and groups the matching events by
 * issue. On `AcceptChanges` it sends one `MoveIssueLifecycleToNextStage` command per issue. The
 * events watched are: delegation, acceptance and reassignment where the user is the assignee;
 * invitation detachment of local origin; and resolve, reopen, due-date and review-decline changes
 * made by someone else. `Apply` drops everything while reprocessing events or when the origin is
 * `ReactionToMultipleEvents`. Otherwise `base.Apply` leads to the protected `When`, whose switch
 * routes each event to a typed overload. Each overload filters the event, then
 * `AppendIssueChangingEvent` stores it per issue, tracks whether all events were local, and
 * registers it with the dispatcher builder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TaskManager.Application;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Common.Extensions.Task;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events.DueDateRemoved;
using TaskManager.Domain.Issues.Events.DueDateSet;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationDetached;
using TaskManager.Domain.Issues.Events.IssueAssigneeSet;
using TaskManager.Domain.Issues.Events.IssueDelegated;
using TaskManager.Domain.Issues.Events.IssueReassigned;
using TaskManager.Domain.Issues.Events.IssueResolved;
using TaskManager.Domain.Issues.Events.IssueReviewDeclined;
using TaskManager.Domain.Issues.Events.IssueReopened;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers.Policies;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueLifecycleEventsObserver : PolicyEventsObserver<IssueLifecycleEventsObserver>
{
	private readonly UserProfile _userProfile;
	private readonly IBuildPolicyCommandsDispatcher _commandsDispatcherBuilder;
	/// <summary>
	/// Holds the current batch only; `AcceptChanges` swaps in a new dictionary rather than clearing
	/// this one.
	/// </summary>
	private IDictionary<Id<Issue>, IList<DomainEvent>> _issueChangingEvents;
	/// <summary>
	/// Passed as the constructor argument of every command that `AcceptChanges` sends.
	/// </summary>
	private bool _allEventsAreLocal = true;

	public IssueLifecycleEventsObserver(
		UserProfile userProfile,
		IBuildPolicyCommandsDispatcher commandsDispatcherBuilder,
		IViewRepositoryOptions viewRepositoryOptions) : base(userProfile, viewRepositoryOptions)
	{
		_userProfile = userProfile;
		_commandsDispatcherBuilder = commandsDispatcherBuilder;
		_issueChangingEvents = new Dictionary<Id<Issue>, IList<DomainEvent>>();
	}

	public override void Apply(IEvent @event, EventOrigin origin)
	{
		if (_isInReprocessingEventsMode || origin == EventOrigin.ReactionToMultipleEvents)
			return;

		base.Apply(@event, origin);
	}

	protected override void When(IEvent @event, EventOrigin origin)
	{
		// Events of any other type match no case and are ignored.
		switch (@event)
		{
			case IssueDelegatedV3 domainEvent:
				When(domainEvent, origin);
				break;
			case IssueAssigneeAcceptedV2 domainEvent:
				When(domainEvent, origin);
				break;
			case IssueAssigneeInvitationDetachedV2 assigneeInvitationDetached:
				When(assigneeInvitationDetached, origin);
				break;
			case IssueReassignedV1 domainEvent:
				When(domainEvent, origin);
				break;
			case IssueResolvedV4 domainEvent:
				When(domainEvent, origin);
				break;
			case IssueReopenedV1 domainEvent:
				When(domainEvent, origin);
				break;
			case DueDateSetV1 domainEvent:
				When(domainEvent, origin);
				break;
			case DueDateRemovedV1 domainEvent:
				When(domainEvent, origin);
				break;
			case IssueReviewDeclinedV1 domainEvent:
				When(domainEvent, origin);
				break;
		}
	}

	/// <summary>
	/// The issue id comes from `GetIssueId()` here, while the other overloads read an `IssueId`
	/// property.
	/// </summary>
	public void When(IssueDelegatedV3 domainEvent, EventOrigin origin)
	{
		if (!UserIsAssignee(domainEvent.AssigneeId))
			return;

		var issueId = domainEvent.GetIssueId();
		AppendIssueChangingEvent(domainEvent, issueId, origin);
	}

	public void When(IssueAssigneeAcceptedV2 domainEvent, EventOrigin origin)
	{
		if (!UserIsAssignee(domainEvent.AssigneeId))
			return;

		var issueId = domainEvent.IssueId;
		AppendIssueChangingEvent(domainEvent, issueId, origin);
	}

	public void When(IssueReassignedV1 domainEvent, EventOrigin origin)
	{
		if (!UserIsAssignee(domainEvent.TargetAssigneeId))
			return;

		var issueId = domainEvent.IssueId;
		AppendIssueChangingEvent(domainEvent, issueId, origin);
	}

	public void When(IssueResolvedV4 domainEvent, EventOrigin origin)
	{
		// True only when the event's collaborator differs from the current user, so the user's own
		// resolve is not counted.
		if (!EventIsFromOtherCollaborator(domainEvent.CollaboratorId)) 
			return;

		AppendIssueChangingEvent(domainEvent, domainEvent.IssueId, origin);
	}

	public void When(IssueAssigneeInvitationDetachedV2 assigneeInvitationDetached, EventOrigin origin)
	{
		// This case has no user check at all: any detachment of `Local` origin is counted, and any
		// other origin is dropped.
		if (origin != EventOrigin.Local)
			return;

		AppendIssueChangingEvent(assigneeInvitationDetached, assigneeInvitationDetached.IssueId, origin);
	}

	public void When(IssueReopenedV1 domainEvent, EventOrigin origin)
	{
		if (!EventIsFromOtherCollaborator(domainEvent.CollaboratorId)) 
			return;

		AppendIssueChangingEvent(domainEvent, domainEvent.IssueId, origin);
	}

	public void When(DueDateSetV1 domainEvent, EventOrigin origin)
	{
		if (!EventIsFromOtherCollaborator(domainEvent.CollaboratorId)) 
			return;

		var issueId = domainEvent.IssueId;
		AppendIssueChangingEvent(domainEvent, issueId, origin);
	}

	public void When(DueDateRemovedV1 domainEvent, EventOrigin origin)
	{
		if (!EventIsFromOtherCollaborator(domainEvent.CollaboratorId)) 
			return;

		var issueId = domainEvent.IssueId;
		AppendIssueChangingEvent(domainEvent, issueId, origin);
	}

	public void When(IssueReviewDeclinedV1 reviewDeclined, EventOrigin origin)
	{
		// The check uses `RequesterId` rather than a collaborator id, so a decline requested by
		// the current user is skipped.
		if (!EventIsFromOtherCollaborator(reviewDeclined.RequesterId)) 
			return;

		var issueId = reviewDeclined.IssueId;
		AppendIssueChangingEvent(reviewDeclined, issueId, origin);
	}

	private void AppendIssueChangingEvent(DomainEvent domainEvent, Id<Issue> issueId, EventOrigin eventOrigin)
	{
		// The first event for an issue creates its list, so a list exists only once it holds at
		// least one event.
		if (!_issueChangingEvents.TryGetValue(issueId, out var events))
		{
			events = new List<DomainEvent>();
			_issueChangingEvents.Add(issueId, events);
		}

		events.Add(domainEvent);

		// Any non-local event clears the flag for the whole batch, and it is never set back to true.
		if (eventOrigin != EventOrigin.Local)
			_allEventsAreLocal = false;

		// The origin travels with the event into the dispatcher builder, next to the locality
		// tracking above.
		_commandsDispatcherBuilder.AppendSourceEvent(domainEvent, eventOrigin);
	}

	public override void AcceptChanges()
	{
		// The base `AcceptChanges` runs first, even in reprocessing mode, where nothing below is
		// sent.
		base.AcceptChanges();

		if (_isInReprocessingEventsMode)
			return;

		// The exchange returns the old dictionary and installs an empty one in a single step, so
		// events appended while commands are being sent land in the next batch instead of the one
		// being iterated.
		var changingEvents = Interlocked.Exchange(ref _issueChangingEvents,  new Dictionary<Id<Issue>, IList<DomainEvent>>());
		foreach (var issueChangingEvents in changingEvents)
		{
			// The guard keeps `Max` below from throwing on an empty list.
			if (!issueChangingEvents.Value.Any())
				continue;

			// One command is sent per issue, waiting for each before the next. `RequestedAt` is
			// the latest `OccuredAt` among that issue's events: events at 10:00 and 10:05 give
			// 10:05.
			_commandsDispatcherBuilder
				.Build(UserProfile)
				.SendAsync(new MoveIssueLifecycleToNextStage(_allEventsAreLocal)
				{
					IssueId = issueChangingEvents.Key,
					EditorId = _userProfile.UserId,
					RequestedAt = issueChangingEvents.Value.Max(x => x.OccuredAt)
				})
				.Wait();
		}
	}

	private bool UserIsAssignee(Id<User> assigneeId)
	{
		return assigneeId == _userProfile.UserId;
	}

	/// <summary>
	/// Returns false when the id equals the current user's, which is what makes the callers skip
	/// self-made changes.
	/// </summary>
	private bool EventIsFromOtherCollaborator(Id<User> collaboratorId)
	{
		return collaboratorId != _userProfile.UserId;
	}
}
