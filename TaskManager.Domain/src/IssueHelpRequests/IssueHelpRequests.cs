/*
 * Event-sourced aggregate that tracks, for one issue, whether a help request is pending and which
 * user was asked. Commands never set state directly: each validates its input, checks current
 * state, then calls Apply with an event, and a private When overload for that event type updates
 * the fields. At most one helper is pending at a time. RequestHelp is ignored while one exists,
 * and cancelling, providing help or resetting each set HelperUserId back to null. Commands that
 * find nothing to do return false instead of throwing.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpProvided;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestCancelled;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequested;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestsCreated;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestsReset;
using TaskManager.Domain.IssueHelpRequests.Exceptions;

namespace TaskManager.Domain.IssueHelpRequests;

using IssueLifecycles;

public class IssueHelpRequests: EventSourcedEntity<IssueHelpRequests>, IAggregateRoot, IIssueHelpRequests
{
    public override Id<IssueHelpRequests> Id { get; protected set; } = default!;
    /// <summary>
    /// The issue this aggregate serves. It is set only from the created event and is put into the
    /// cancel, provide and reset events.
    /// </summary>
    private Id<Issue> IssueId { get; set; } = default!;

    /// <summary>
    /// Derived from HelperUserId, so there is no separate flag that could drift out of step with
    /// it.
    /// </summary>
    public bool HelpRequested => HelperUserId.HasValue;
    public Id<User>? HelperUserId { get; protected set; }

    /// <summary>
    /// Rebuilds the aggregate from stored events; the stream version is passed through to the base
    /// class.
    /// </summary>
    public IssueHelpRequests(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion) { }

    public IssueHelpRequests(Id<IssueHelpRequests> id, Id<Issue> issueId)
    {
        // Both ids are checked before anything is applied, so the created event never holds an
        // unspecified id. A failed check throws ArgumentRequired naming the parameter.
        Assert.True<ArgumentRequired>(TaskManager.Common.Id.IsSpecified(id), nameof(id));
        Assert.True<ArgumentRequired>(TaskManager.Common.Id.IsSpecified(issueId), nameof(issueId));

        // Id and IssueId are assigned by the When handler for this event, not by the constructor
        // itself.
        Apply(new IssueHelpRequestsCreatedV2(id, issueId));
    }

    // ReSharper disable once UnusedMember.Local
    private void When(IssueHelpRequestsCreatedV2 issueHelpRequestsCreated)
    {
        Id = issueHelpRequestsCreated.Id;
        IssueId = issueHelpRequestsCreated.IssueId;
    }

    /// <summary>
    /// The requester id must not be Unknown and the provider must not be null. The issue argument
    /// is not null-checked before its State is read.
    /// </summary>
    public void RequestHelp(IIssue issue, Id<User> helpRequesterUserId, Collaborator helpProvider)
    {
        Assert.True<ArgumentRequired>(helpRequesterUserId != Id<User>.Unknown, nameof(helpRequesterUserId));
        Assert.ArgumentNotNull<ArgumentRequired>(helpProvider, nameof(helpProvider));

        // This check runs before the pending-request test, so a non-Open issue throws
        // OpenIssueRequired even when help is already requested.
        Assert.True<OpenIssueRequired>(issue.State == IssueState.Open, issue.Id);

        // A second request while one is pending does nothing and raises no error; the first helper
        // stays in place.
        if (HelpRequested)
            return;

        // The event takes its issue id from the issue argument, not from this aggregate's IssueId.
        Apply(new IssueHelpRequestedV2(helpRequesterUserId, issue.Id, helpProvider.UserId));
    }

    private void When(IssueHelpRequestedV2 issueHelpRequested)
    {
        HelperUserId = issueHelpRequested.HelperUserId;
    }

    /// <summary>
    /// Returns false and applies nothing when no helper is pending. Otherwise it records the editor
    /// as the one who cancelled. Any editor can cancel; there is no check against the helper,
    /// unlike ProvideHelp.
    /// </summary>
    public bool CancelHelpRequest(ICanChangeHelpRequest editor)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));

        if (!HelperUserId.HasValue)
            return false;

        Apply(new IssueHelpRequestCancelledV3(editor.UserId, IssueId));

        return true;
    }

    private void When(IssueHelpRequestCancelledV3 issueHelpRequestCancelled)
    {
        HelperUserId = null;
    }

    /// <summary>
    /// The null check on editor runs before the pending test. When nothing is pending the method
    /// returns false without checking who the editor is.
    /// </summary>
    public bool ProvideHelp(ICanChangeHelpRequest editor)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));

        if (!HelpRequested)
            return false;

        // Example: helper U1 is pending and U2 calls this method. U2 differs from U1, so
        // UserIsNotARequestedHelper is thrown with IssueId and U2, and no event is applied.
        Assert.True<UserIsNotARequestedHelper>(editor.UserId == HelperUserId, IssueId, editor.UserId);

        Apply(new IssueHelpProvidedV2(editor.UserId, IssueId));

        return true;
    }

    private void When(IssueHelpProvidedV2 helpProvided)
    {
        HelperUserId = null;
    }

    /// <summary>
    /// Clears a pending request without naming an editor. Returns false when there was nothing to
    /// clear.
    /// </summary>
    public bool Reset()
    {
        if (!HelpRequested)
            return false;

        Apply(new IssueHelpRequestsResetV1(IssueId));

        return true;
    }

    private void When(IssueHelpRequestsResetV1 issueHelpRequestsReset)
    {
        // Same effect as a cancel or a provided-help event: no helper remains pending afterwards.
        HelperUserId = null;
    }
}
