/*
 * Collects the ids of issues touched by delegation, assignee-invitation, reassignment,
 * delegation-revert, review, resolve and delete events. On `AcceptChanges` it sends one
 * `ResetHelpRequests` command per collected issue. Each `When` both records the issue id and
 * appends the event to the dispatcher builder as a source event, which is done before the
 * dispatcher is built. Because ids are kept in a `HashSet`, several events on one issue within a
 * batch yield a single command.
 */
using System.Collections.Generic;
using TaskManager.Application;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Common;
using TaskManager.Common.Extensions.Task;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationAttached;
using TaskManager.Domain.Issues.Events.IssueDelegated;
using TaskManager.Domain.Issues.Events.IssueDelegationReverted;
using TaskManager.Domain.Issues.Events.IssueDeleted;
using TaskManager.Domain.Issues.Events.IssueMovedToReview;
using TaskManager.Domain.Issues.Events.IssueReassigned;
using TaskManager.Domain.Issues.Events.IssueResolved;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.DomainEventsObservers.Policies;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueHelpRequestsObserver : LocalChangesBasedPolicyEventsObserver<IssueHelpRequestsObserver>
{
	private readonly IBuildLocalPolicyCommandsDispatcher _commandsDispatcherBuilder;
	/// <summary>
	/// Accumulates across `When` calls until the next `AcceptChanges`; nothing else reads or clears
	/// it.
	/// </summary>
	private readonly HashSet<Id<Issue>> _changedIssues = [];

	public IssueHelpRequestsObserver(
		UserProfile userProfile,
		IViewRepositoryOptions viewRepositoryOptions,
		IBuildLocalPolicyCommandsDispatcher commandsDispatcherBuilder) : base(userProfile, viewRepositoryOptions)
	{
		_commandsDispatcherBuilder = commandsDispatcherBuilder;
	}

	public void When(IssueDelegatedV3 domainEvent)
	{
		_changedIssues.Add(domainEvent.IssueId);
		_commandsDispatcherBuilder.AppendSourceEvent(domainEvent);
	}

	public void When(IssueAssigneeInvitationAttachedV4 domainEvent)
	{
		_changedIssues.Add(domainEvent.IssueId);
		_commandsDispatcherBuilder.AppendSourceEvent(domainEvent);
	}

	public void When(IssueReassignedV1 domainEvent)
	{
		_changedIssues.Add(domainEvent.IssueId);
		_commandsDispatcherBuilder.AppendSourceEvent(domainEvent);
	}

	public void When(IssueDelegationRevertedV2 domainEvent)
	{
		_changedIssues.Add(domainEvent.IssueId);
		_commandsDispatcherBuilder.AppendSourceEvent(domainEvent);
	}

	public void When(IssueMovedToReviewV2 domainEvent)
	{
		_changedIssues.Add(domainEvent.IssueId);
		_commandsDispatcherBuilder.AppendSourceEvent(domainEvent);
	}

	public void When(IssueResolvedV4 domainEvent)
	{
		_changedIssues.Add(domainEvent.IssueId);
		_commandsDispatcherBuilder.AppendSourceEvent(domainEvent);
	}

	public void When(IssueDeletedV1 domainEvent)
	{
		_changedIssues.Add(domainEvent.IssueId);
		_commandsDispatcherBuilder.AppendSourceEvent(domainEvent);
	}

	public override void AcceptChanges()
	{
		var commands = new List<ICommand>();

		foreach (var issueId in _changedIssues)
		{
			// Every command carries the current user as editor and is created with
			// removeDuringReversal set to true.
			commands.Add(new ResetHelpRequests(removeDuringReversal: true) { IssueId = issueId, EditorId = UserProfile.UserId });
		}
		// The set is cleared before sending, so a later `AcceptChanges` starts empty even if the
		// send below throws.
		_changedIssues.Clear();

		// Blocks until the send completes. When no issue changed, an empty command list is still
		// passed to `SendAsync`.
		_commandsDispatcherBuilder.Build(UserProfile).SendAsync(commands).IgnoreCapturedContext().Wait();
	}
}
