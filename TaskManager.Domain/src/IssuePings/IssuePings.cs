/*
 * Event-sourced aggregate that checks whether one collaborator may ping another on a single issue
 * and records each allowed ping as an event. It is built either from a stored event stream and
 * version or from an id pair, which applies IssuePingsCreatedV2. Ping runs null checks, a
 * self-ping check, the own-issue rule and the collaborator rule table, in that order, before it
 * applies IssueUserPingedV2. Only the creation and archive handlers set Id and IssueId. The
 * handlers for older auto-ping events, and the one for IssueUserPingedV2, are empty, so replaying
 * those events leaves state unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.IssuePings.Events;
using TaskManager.Domain.IssuePings.Exceptions;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.IssuePings;

public class IssuePings : EventSourcedEntity<IssuePings>, IAggregateRoot
{
    public override Id<IssuePings> Id { get; protected set; }

    public Id<Issue> IssueId { get; private set; }

    /// <summary>
    /// Rebuild path: the base constructor takes the stored events and stream version, and only the
    /// creation and archive handlers below give the aggregate its state.
    /// </summary>
    public IssuePings(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    /// <summary>
    /// Id and IssueId are not assigned here; they come from the When handler for the creation
    /// event, as they do when an old stream is replayed.
    /// </summary>
    public IssuePings(Id<IssuePings> id, Id<Issue> issueId)
    {
        Apply(new IssuePingsCreatedV2(id, issueId));
    }

    public void When(IssuePingsCreatedV2 issuePingsCreated)
    {
        IssueId = issuePingsCreated.IssueId;
        Id = issuePingsCreated.Id;
    }

    /// <summary>
    /// The null checks run first because every later rule dereferences Issue, PingingUser and
    /// PingedUser. Each failed check throws its own exception type, so an event is applied only
    /// after every check has passed.
    /// </summary>
    public void Ping(IRequestPingIssueCollaborator requestPingIssueCollaborator, ICanPingCollaborators collaborator)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(requestPingIssueCollaborator, nameof(requestPingIssueCollaborator));
        Assert.ArgumentNotNull<ArgumentRequired>(requestPingIssueCollaborator.Issue, "issue");
        Assert.ArgumentNotNull<ArgumentRequired>(requestPingIssueCollaborator.PingingUser, "pinging user");
        Assert.ArgumentNotNull<ArgumentRequired>(requestPingIssueCollaborator.PingedUser, "pinged user");

        // Self-pings are refused by comparing user ids alone; for example, if the pinging user and
        // the pinged user are both user 7, InvalidOperation is thrown before any role rule runs.
        Assert.AssertArgumentNotEquals<InvalidOperation>(requestPingIssueCollaborator.PingedUser.UserId,
            requestPingIssueCollaborator.PingingUser.UserId,
            $"User {requestPingIssueCollaborator.PingingUser.UserId} cannot ping himself");

        // PingIsNotAllowed carries only IssueId, so its message names the issue and not the users.
        Assert.True<PingIsNotAllowed>(PingIsAllowed(requestPingIssueCollaborator), IssueId);
        Assert.True<CollaboratorsCannotPingEachOther>(
            CollaboratorsCanPingEachOther(requestPingIssueCollaborator),
            $"Collaborator {requestPingIssueCollaborator.PingingUser.UserId} cannot ping collaborator" +
            $" {requestPingIssueCollaborator.PingedUser.UserId} in issue {IssueId}");

        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, nameof(collaborator));

        // The event records this aggregate's Id, the issue creator, the issue and both user ids.
        // Its When is empty, so a ping never changes aggregate state and the same pair can ping
        // again.
        Apply(new IssueUserPingedV2(Id, requestPingIssueCollaborator.Issue.CreatorId, IssueId,
            requestPingIssueCollaborator.PingingUser.UserId,
            requestPingIssueCollaborator.PingedUser.UserId));
    }

    public void When(IssueUserPingedV2 issueUserPingedV1)
    {
    }

    /// <summary>
    /// A ping is refused here only when IsOwnIssue holds; every other case goes on to the
    /// collaborator rules.
    /// </summary>
    private bool PingIsAllowed(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        return !IsOwnIssue(requestPingIssueCollaborator);
    }

    /// <summary>
    /// Returns true at the first rule that matches and false when none do. A virtual pinged user is
    /// refused before any rule, and on a workgroup issue so is a delegation with no named acceptor.
    /// </summary>
    private bool CollaboratorsCanPingEachOther(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        if (PingedUserIsVirtual(requestPingIssueCollaborator))
        {
            return false;
        }

        if (IsWorkgroupIssue(requestPingIssueCollaborator))
        {
            if (IsIssueDelegatedWithoutDesignatedAcceptor(requestPingIssueCollaborator))
            {
                return false;
            }

            // On a workgroup issue, someone who is not the requester, the assignee or the pending
            // assignee may ping the assignee or pending assignee. When this does not match, the
            // general rules below still apply.
            if (!PingingUserIsIssueCollaborator(requestPingIssueCollaborator)
                && (PingedUserIsPendingAssignee(requestPingIssueCollaborator) ||
                    PingedUserIsAssignee(requestPingIssueCollaborator)))
            {
                return true;
            }
        }

        // The assignee may ping the requester.
        if (PingingUserIsAssignee(requestPingIssueCollaborator) && PingedUserIsRequester(requestPingIssueCollaborator))
        {
            return true;
        }

        // The requester may ping either the assignee or the pending assignee.
        if (PingingUserIsRequester(requestPingIssueCollaborator))
        {
            if (PingedUserIsAssignee(requestPingIssueCollaborator))
            {
                return true;
            }

            if (PingedUserIsPendingAssignee(requestPingIssueCollaborator))
            {
                return true;
            }
        }

        // The pending assignee may ping the requester.
        if (PingingUserIsPendingAssignee(requestPingIssueCollaborator) && PingedUserIsRequester(requestPingIssueCollaborator))
        {
            return true;
        }

        // A watcher may ping the assignee or pending assignee. For example, watcher 5 pinging
        // requester 3, who is neither assignee nor pending assignee, falls through to false.
        if (requestPingIssueCollaborator.Issue.Watchers.Any(x => x == requestPingIssueCollaborator.PingingUser.UserId))
        {
            if (PingedUserIsAssignee(requestPingIssueCollaborator) ||
                PingedUserIsPendingAssignee(requestPingIssueCollaborator))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The pending-assignee test uses ?., so a missing IssuePendingAssignee record does not throw.
    /// </summary>
    private bool PingingUserIsIssueCollaborator(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        var pingingUserId = requestPingIssueCollaborator.PingingUser.UserId;
        return requestPingIssueCollaborator.Issue.RequesterId == pingingUserId ||
               requestPingIssueCollaborator.Issue.AssigneeId == pingingUserId ||
               requestPingIssueCollaborator.IssuePendingAssignee?.PendingAssigneeId == pingingUserId;
    }

    private bool PingingUserIsRequester(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        return requestPingIssueCollaborator.PingingUser.UserId == requestPingIssueCollaborator.Issue.RequesterId;
    }

    /// <summary>
    /// All three conditions must hold. A user who is both requester and assignee while an
    /// invitation is pending is not treated as owner, so their ping passes this check.
    /// </summary>
    private bool IsOwnIssue(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        var pingingUserId = requestPingIssueCollaborator.PingingUser.UserId;
        return requestPingIssueCollaborator.Issue.AssigneeId == pingingUserId &&
               !requestPingIssueCollaborator.Issue.PendingAssigneeInvitationId.HasValue &&
               requestPingIssueCollaborator.Issue.RequesterId == pingingUserId;
    }

    /// <summary>
    /// True only when the issue has an invitation and the pending-assignee record exists with a
    /// null PendingAssigneeId; a null record does not match the property pattern.
    /// </summary>
    private bool IsIssueDelegatedWithoutDesignatedAcceptor(IRequestPingIssueCollaborator
        requestPingIssueCollaborator)
    {
        return requestPingIssueCollaborator.Issue.PendingAssigneeInvitationId.HasValue &&
               requestPingIssueCollaborator.IssuePendingAssignee is { PendingAssigneeId: null };
    }

    private bool IsWorkgroupIssue(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        return requestPingIssueCollaborator.Issue.WorkgroupId.HasValue;
    }

    private static bool PingedUserIsRequester(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        return requestPingIssueCollaborator.PingedUser.UserId == requestPingIssueCollaborator.Issue.RequesterId;
    }

    private static bool PingedUserIsVirtual(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        return requestPingIssueCollaborator.PingedUser.IsVirtualUser;
    }

    private static bool PingedUserIsAssignee(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        return requestPingIssueCollaborator.PingedUser.UserId == requestPingIssueCollaborator.Issue.AssigneeId;
    }

    /// <summary>
    /// Uses ?., like PingingUserIsPendingAssignee, so a missing pending-assignee record does not
    /// throw.
    /// </summary>
    private static bool PingedUserIsPendingAssignee(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        return requestPingIssueCollaborator.PingedUser.UserId ==
               requestPingIssueCollaborator.IssuePendingAssignee?.PendingAssigneeId;
    }

    private static bool PingingUserIsAssignee(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        return requestPingIssueCollaborator.Issue.AssigneeId == requestPingIssueCollaborator.PingingUser.UserId;
    }

    private static bool PingingUserIsPendingAssignee(IRequestPingIssueCollaborator requestPingIssueCollaborator)
    {
        return requestPingIssueCollaborator.PingingUser.UserId ==
               requestPingIssueCollaborator.IssuePendingAssignee?.PendingAssigneeId;
    }

    [Obsolete("Left for backward compatibility")]
    public void When(IssueOwnerAutoPingedV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    public void When(IssueAssigneeAutoPingedV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    public void When(IssueRequesterAutoPingedV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    public void When(NextOwnerAutoPingDateUpdatedV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    public void When(NextAssigneeAutoPingDateUpdatedV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    public void When(NextRequesterAutoPingDateRemovedV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    public void When(AutoPingDatesResetV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    private void When(NextRequesterAutoPingDateUpdatedV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    private void When(AutoPingsDueDateUpdatedV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    private void When(AutoPingsLastAssigneeChangeDateUpdatedV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    private void When(AutoPingsLastAssigneeCommentDateUpdatedV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    private void When(AutoPingsLastPrivateActivityDateUpdatedV1 @event)
    {
    }

    [Obsolete("Left for backward compatibility")]
    private void When(AutoPingsLastSharedActivityDateUpdatedV1 @event)
    {
    }

    /// <summary>
    /// The archive event carries the base class's UnmutatedVersion together with the current Id and
    /// IssueId.
    /// </summary>
    public void Archive()
    {
        Apply(new IssuePingsArchivedV1(Id, UnmutatedVersion, IssueId));
    }

    /// <summary>
    /// Sets Id and IssueId again from the event, so replaying an archived stream yields the same
    /// identifiers that the creation event gave.
    /// </summary>
    private void When(IssuePingsArchivedV1 issuePingsArchived)
    {
        Id = issuePingsArchived.Id;
        IssueId = issuePingsArchived.IssueId;
    }
}
