#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Extensions.DynamicExtensions;
using TaskManager.Domain.Collaborators.Providers;
using TaskManager.Domain.Issues.AssigneeInvitations.Events;
using TaskManager.Domain.Issues.AssigneeInvitations.Events.UserAddedToIssueAssigneeInvitation;
using TaskManager.Domain.Issues.AssigneeInvitations.Permissions;
using TaskManager.Domain.Issues.Exceptions;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

#endregion

namespace TaskManager.Domain.Issues.AssigneeInvitations;

public class IssueAssigneeInvitation : EventSourcedEntity<IssueAssigneeInvitation>, IAggregateRoot, IIssueAssigneeInvitation
{
    public override Id<IssueAssigneeInvitation> Id { get; protected set; }

    public Id<Issue> IssueId { get; private set; }

    public Id<User>? AcceptedUserId { get; private set; }

    public Id<User>? DesignatedAcceptorUserId { get; private set; }

    public Id<User> InviterId { get; private set; }

    public bool IsAccepted { get; private set; }

    private bool IsReverted { get; set; }

    public virtual bool IsPending => !IsAccepted && !IsReverted;

    protected IDictionary<Id<User>, IssueReceivedNotification> IssueReceivedNotificationsByUser { get; private set; } = new Dictionary<Id<User>, IssueReceivedNotification>();

    /// <summary>
    /// Events recorded by child notifications are merged into the invitation's own event list, so
    /// one save persists the whole aggregate. Union also drops any event that compares equal to one
    /// already present.
    /// </summary>
    public override IEnumerable<IEvent> MutatingEvents =>
        base.MutatingEvents.Union(_issueReceivedNotifications.SelectMany(x => x.Value.MutatingEvents));

    private readonly IDictionary<Id<IssueReceivedNotification>, IssueReceivedNotification> _issueReceivedNotifications = new Dictionary<Id<IssueReceivedNotification>, IssueReceivedNotification>();

    protected IssueAssigneeInvitation()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="IssueAssigneeInvitation"/> class.
    /// </summary>
    /// <param name="domainEvents">The domain events.</param>
    /// <param name="streamVersion">The stream version.</param>
    public IssueAssigneeInvitation(IEnumerable<IEvent> domainEvents, int streamVersion)
        : base(domainEvents, streamVersion) { }

    /// <summary>
    /// Creates the with designated acceptor.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="issueId">The issue identifier.</param>
    /// <param name="inviterId">The inviter identifier.</param>
    /// <param name="assignee">The assignee.</param>
    /// <param name="lock">The lock.</param>
    /// <returns></returns>
    public static IssueAssigneeInvitation CreateWithDesignatedAcceptor(
        Id<IssueAssigneeInvitation> id,
        Id<Issue> issueId,
        Id<User> inviterId,
        ICollaborator assignee,
        IProvideIssueLockInfo @lock)
    {
        Assert.True<ArgumentRequired>(@lock != null, nameof(@lock));

        var issueAssigneeInvitation = new IssueAssigneeInvitation(id, issueId, Inviter.FromUser(inviterId), assignee.UserId);

        // A virtual user, or an inviter who invites themselves, accepts at once; no notification
        // is created for them.
        if (assignee.IsVirtualUser || assignee.UserId == inviterId)
        {
            issueAssigneeInvitation.Accept(assignee);
        }
        else if (assignee.UserId != inviterId)
        {
            var notificationId = issueAssigneeInvitation.CreateIssueReceivedNotification(assignee.UserId);

            // While the issue is locked the notification is created but left inactive; Unlock
            // activates it later.
            if (!@lock.IsLocked)
            {
                issueAssigneeInvitation.ActivateIssueReceivedNotification(notificationId.Value);
            }
        }

        return issueAssigneeInvitation;
    }

    /// <summary>
    /// Creates the without designated acceptor.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="issueId">The issue identifier.</param>
    /// <param name="inviterId">The inviter identifier.</param>
    /// <returns></returns>
    public static IssueAssigneeInvitation CreateWithoutDesignatedAcceptor(
        Id<IssueAssigneeInvitation> id,
        Id<Issue> issueId,
        Id<User> inviterId) => new(id, issueId, Inviter.FromUser(inviterId), null);

    /// <summary>
    /// Initializes a new instance of the <see cref="IssueAssigneeInvitation"/> class.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="issueId">The issue identifier.</param>
    /// <param name="inviter">The inviter.</param>
    /// <param name="designatedAcceptorId">The designated acceptor identifier.</param>
    private IssueAssigneeInvitation(
        Id<IssueAssigneeInvitation> id,
        Id<Issue> issueId,
        Inviter inviter,
        Id<User>? designatedAcceptorId)
    {
        // The created event must be applied first, since its handler sets Id and IssueId, which
        // later events and notifications rely on.
        Apply(new IssueAssigneeInvitationCreatedV4(id, issueId, inviter.UserId));

        if (designatedAcceptorId.HasValue)
        {
            Apply(new DesignatedAcceptorSetV1(id, issueId, designatedAcceptorId.Value));
        }
    }

    #region When methods
    /// <summary>
    /// Whens the specified issue assignee invitation created.
    /// </summary>
    /// <param name="issueAssigneeInvitationCreated">The issue assignee invitation created.</param>
    private void When(IssueAssigneeInvitationCreatedV4 issueAssigneeInvitationCreated)
    {
        Id = issueAssigneeInvitationCreated.AssigneeInvitationId;
        IssueId = issueAssigneeInvitationCreated.IssueId;
        InviterId = issueAssigneeInvitationCreated.InviterId;
    }

    /// <summary>
    /// Whens the specified designated acceptor set.
    /// </summary>
    /// <param name="designatedAcceptorSet">The designated acceptor set.</param>
    private void When(DesignatedAcceptorSetV1 designatedAcceptorSet)
    {
        DesignatedAcceptorUserId = designatedAcceptorSet.DesignatedAcceptorUserId;
    }
    #endregion

    /// <summary>
    /// Accepts the specified assignee.
    /// </summary>
    /// <param name="assignee">The assignee.</param>
    public void Accept(ICollaborator assignee)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(assignee, nameof(assignee));
        // The acceptor check runs before the pending check, so a wrong user gets AcceptorRequires
        // even on a closed invitation.
        Assert.True<AcceptorRequires>(CanBeAcceptedBy(assignee.UserId));
        Assert.True<PendingInvitationRequired>(IsPending);

        Apply(new IssueAssigneeInvitationAcceptedV1(Id, IssueId, assignee.UserId));
        // Pending notifications are dismissed after acceptance, because nobody needs to act on the
        // invitation anymore.
        DismissAllNotifications();
    }

    #region When methods
    /// <summary>
    /// Whens the specified issue assignee invitation accepted.
    /// </summary>
    /// <param name="issueAssigneeInvitationAccepted">The issue assignee invitation accepted.</param>
    private void When(IssueAssigneeInvitationAcceptedV1 issueAssigneeInvitationAccepted)
    {
        IsAccepted = true;
        AcceptedUserId = issueAssigneeInvitationAccepted.AssigneeId;
    }
    #endregion

    /// <summary>
    /// Reverts the specified authorization.
    /// </summary>
    /// <param name="issueDelegationManager">The issue delegation manager.</param>
    public void Revert(ICanManageIssueDelegation issueDelegationManager)
    {
        // The manager argument is checked only for presence; it serves as proof that the caller
        // may manage delegation.
        Assert.ArgumentNotNull<IssueDelegationManagerRequired>(issueDelegationManager);
        // Only acceptance blocks reverting; an invitation that is already reverted can be reverted
        // again and records another event.
        Assert.False<NotAcceptedInvitationRequired>(IsAccepted);

        // Notifications are dismissed before the reverted event so their dismissal is recorded
        // while the invitation is still pending.
        DismissAllNotifications();

        Apply(new IssueAssigneeInvitationRevertedV2(Id, IssueId, InviterId));
    }

    #region When methods
    /// <summary>
    /// Whens the specified issue assignee invitation reverted.
    /// </summary>
    /// <param name="issueAssigneeInvitationReverted">The issue assignee invitation reverted.</param>
    private void When(IssueAssigneeInvitationRevertedV2 issueAssigneeInvitationReverted)
    {
        IsReverted = true;
    }

    /// <summary>
    /// Older streams recorded cancellation under this event; it is treated the same as a revert.
    /// </summary>
    [Obsolete]
    private void When(IssueAssigneeInvitationCancelledV2 issueAssigneeInvitationCancelled)
    {
        IsReverted = true;
    }
    #endregion

    /// <summary>
    /// Rejects the specified rejecter.
    /// </summary>
    /// <param name="rejecter">The rejecter.</param>
    public void Reject(ICanRejectAssigneeInvitation rejecter)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(rejecter, nameof(rejecter));
        Assert.True<RejecterRequired>(DesignatedAcceptorUserId == rejecter.UserId);
        Assert.True<PendingInvitationRequired>(IsPending);

        if (InviterId != rejecter.UserId)
        {
            // Rejection transfers the inviter role to the rejecter when it is someone else, so the
            // rejected event records the rejecter as inviter.
            ChangeInviterTo(rejecter.UserId);
        }

        DismissAllNotifications();

        // The acceptor is cleared before the rejection event so that, on replay, the rejected
        // state has no designated acceptor.
        Apply(new DesignatedAcceptorClearedV1(Id, IssueId, DesignatedAcceptorUserId.Value));
        Apply(new IssueAssigneeInvitationRejectedV1(Id, IssueId, InviterId, rejecter.UserId));
    }

    #region When methods
    /// <summary>
    /// Whens the specified issue assignee invitation rejected.
    /// </summary>
    /// <param name="issueAssigneeInvitationRejected">The issue assignee invitation rejected.</param>
    private void When(IssueAssigneeInvitationRejectedV1 issueAssigneeInvitationRejected)
    {
        // nothing
    }
    #endregion

    /// <summary>
    /// Whens the specified designated acceptor cleared.
    /// </summary>
    /// <param name="designatedAcceptorCleared">The designated acceptor cleared.</param>
    private void When(DesignatedAcceptorClearedV1 designatedAcceptorCleared)
    {
        DesignatedAcceptorUserId = null;
    }

    #region Obsolete When methods
    /// <summary>
    /// These handlers stay so that old event streams still replay; the events change no state.
    /// </summary>
    [Obsolete]
    private void When(UserAddedToIssueAssigneeInvitationV2 userAdded)
    {
        // nothing
    }

    [Obsolete]
    private void When(UserRemovedFromIssueAssigneeInvitationV2 userRemoved)
    {
        // nothing
    }

    [Obsolete]
    private void When(WorkgroupAttachedToInvitationV1 workgroupAdded)
    {
        // nothing
    }

    [Obsolete]
    private void When(WorkgroupDetachedFromInvitationV1 workgroupRemoved)
    {
        // nothing
    }
    #endregion

    /// <summary>
    /// Locks at.
    /// </summary>
    /// <param name="lockedAt">The locked at.</param>
    public void Lock(DateTime lockedAt)
    {
        foreach (var notification in _issueReceivedNotifications.Values)
        {
            notification.Snooze(lockedAt);
        }
    }

    /// <summary>
    /// Unlocks at.
    /// </summary>
    /// <param name="unlockedAt">The unlocked at.</param>
    public void Unlock(DateTime unlockedAt)
    {
        foreach (var notification in _issueReceivedNotifications.Values)
        {
            // Dismissed notifications stay dismissed; only those still open are reactivated when
            // the issue is unlocked.
            if (notification.DismissedAt == null)
            {
                notification.Activate(unlockedAt);
            }
        }
    }

    /// <summary>
    /// Determines whether this instance can reject the specified user identifier.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <returns>
    ///   <c>true</c> if this instance can reject the specified user identifier; otherwise, <c>false</c>.
    /// </returns>
    public bool CanReject(Id<User> userId)
    {
        return DesignatedAcceptorUserId == userId;
    }

    /// <summary>
    /// Dismisses the designated acceptor.
    /// </summary>
    /// <param name="inviter">The inviter.</param>
    /// <param name="designatedAcceptorId">The designated acceptor identifier.</param>
    public void DismissDesignatedAcceptor(Inviter inviter, Id<User> designatedAcceptorId)
    {
        Assert.True<PendingInvitationRequired>(IsPending);
        // The caller must name the current acceptor; a mismatch throws instead of silently
        // clearing someone else.
        Assert.True<InvalidObjectState>(DesignatedAcceptorUserId == designatedAcceptorId, "Not designated acceptor");

        if (InviterId != inviter.UserId)
        {
            ChangeInviterTo(inviter.UserId);
        }

        DismissNotificationForUser(designatedAcceptorId);

        Apply(new DesignatedAcceptorClearedV1(Id, IssueId, designatedAcceptorId));
    }

    /// <summary>
    /// Replaces the designated acceptor.
    /// </summary>
    /// <param name="inviter">The inviter.</param>
    /// <param name="designatedAcceptorId">The designated acceptor identifier.</param>
    public void SetDesignatedAcceptor(Inviter inviter, Id<User> designatedAcceptorId)
    {
        Assert.True<PendingInvitationRequired>(IsPending);

        // An existing acceptor is cleared and their notification dismissed first, so at most one
        // designated acceptor holds an active notification.
        if (DesignatedAcceptorUserId != null)
        {
            DismissNotificationForUser(DesignatedAcceptorUserId.Value);

            Apply(new DesignatedAcceptorClearedV1(Id, IssueId, DesignatedAcceptorUserId.Value));
        }

        if (InviterId != inviter.UserId)
        {
            ChangeInviterTo(inviter.UserId);
        }

        // If the new acceptor already had a notification from earlier, that same notification is
        // reactivated instead of a new one being created.
        Id<IssueReceivedNotification>? id = CreateIssueReceivedNotification(designatedAcceptorId);

        // Unlike creation, this activates the new notification straight away without consulting
        // the issue lock.
        ActivateIssueReceivedNotification(id.Value);

        Apply(new DesignatedAcceptorSetV1(Id, IssueId, designatedAcceptorId));
    }

    /// <summary>
    /// Replaces the user.
    /// </summary>
    /// <param name="fromUserId">From user identifier.</param>
    /// <param name="toUserId">To user identifier.</param>
    public void ReplaceUser(Id<User> fromUserId, Id<User> toUserId)
    {
        Assert.True<PendingInvitationRequired>(IsPending);

        if (InviterId == fromUserId)
        {
            ChangeInviterTo(toUserId);
        }

        if (DesignatedAcceptorUserId == fromUserId)
        {
            // The same DesignatedAcceptorSetV1 event is applied twice here, once before and once
            // after the notification swap.
            Apply(new DesignatedAcceptorSetV1(Id, IssueId, toUserId));

            DismissNotificationForUser(fromUserId);
            Id<IssueReceivedNotification>? id = CreateIssueReceivedNotification(toUserId);
            ActivateIssueReceivedNotification(id.Value);

            Apply(new DesignatedAcceptorSetV1(Id, IssueId, toUserId));
        }
    }

    /// <summary>
    /// Determines whether this instance [can be accepted by] the specified user identifier.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <returns>
    ///   <c>true</c> if this instance [can be accepted by] the specified user identifier; otherwise, <c>false</c>.
    /// </returns>
    public bool CanBeAcceptedBy(Id<User> userId)
    {
        // With no designated acceptor, anyone may accept.
        return
            DesignatedAcceptorUserId == null ||
            DesignatedAcceptorUserId == userId;
    }

    /// <summary>
    /// Changes the inviter to.
    /// </summary>
    /// <param name="inviterId">The inviter identifier.</param>
    public void ChangeInviterTo(Id<User> inviterId)
    {
        // Changing to the current inviter is a no-op and is permitted even when the invitation is
        // no longer pending.
        if (inviterId == InviterId)
        {
            return;
        }

        Assert.True<PendingInvitationRequired>(IsPending);

        Apply(new InviterChangedV1(Id, IssueId, InviterId, inviterId));
    }

    /// <summary>
    /// Whens the specified inviter changed.
    /// </summary>
    /// <param name="inviterChanged">The inviter changed.</param>
    private void When(InviterChangedV1 inviterChanged)
    {
        InviterId = inviterChanged.NewInviterId;
    }

    /// <summary>
    /// Dismisses the specified notification.
    /// </summary>
    public bool DismissNotification(ICollaborator collaborator)
    {
        return DismissNotificationForUser(collaborator.UserId);
    }

    /// <summary>
    /// Dismisses all notifications.
    /// </summary>
    private void DismissAllNotifications()
    {
        // Dismiss runs on several notifications concurrently; each notification's Dismiss must not
        // rely on shared, unsynchronized state, since any events they record are collected later
        // through MutatingEvents.
        Parallel.ForEach(IssueReceivedNotificationsByUser.Values, notification => notification.Dismiss());
    }

    /// <summary>
    /// Dismisses the notification for user.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <returns></returns>
    private bool DismissNotificationForUser(Id<User> userId)
    {
        // Returns false when the user has no notification or when Dismiss reports that nothing
        // changed.
        return IssueReceivedNotificationsByUser.TryGetValue(userId, out var notification)
            && notification.Dismiss();
    }

    /// <summary>
    /// Whens the specified issue received notification created.
    /// </summary>
    /// <param name="issueReceivedNotificationCreated">The issue received notification created.</param>
    private void When(IssueReceivedNotificationCreatedV3 issueReceivedNotificationCreated)
    {
        // During replay the notification is rebuilt from its creation event alone, at version 0;
        // its later events are routed to it by the When handlers below.
        var notification = new IssueReceivedNotification(new[] { issueReceivedNotificationCreated }, 0);

        IssueReceivedNotificationsByUser.Add(issueReceivedNotificationCreated.AssigneeId, notification);
        _issueReceivedNotifications.Add(notification.Id, notification);
    }

    /// <summary>
    /// Whens the specified issue received notification dismissed.
    /// </summary>
    /// <param name="issueReceivedNotificationDismissed">The issue received notification dismissed.</param>
    private void When(IssueReceivedNotificationDismissedV1 issueReceivedNotificationDismissed)
    {
        if (_issueReceivedNotifications.TryGetValue(issueReceivedNotificationDismissed.Id, out var notification))
        {
            // The notification's When overloads are not reachable statically, so they are
            // dispatched dynamically; a notification id that is unknown here is ignored.
            notification.AsDynamic()?.When(issueReceivedNotificationDismissed);
        }
    }

    /// <summary>
    /// Whens the specified issue received notification snoozed.
    /// </summary>
    /// <param name="issueReceivedNotificationSnoozed">The issue received notification snoozed.</param>
    private void When(IssueReceivedNotificationSnoozedV1 issueReceivedNotificationSnoozed)
    {
        if (_issueReceivedNotifications.TryGetValue(issueReceivedNotificationSnoozed.Id, out var notification))
        {
            notification.AsDynamic()?.When(issueReceivedNotificationSnoozed);
        }
    }

    /// <summary>
    /// Whens the specified change counter updated.
    /// </summary>
    /// <param name="changeCounterUpdated">The change counter updated.</param>
    private void When(IssueReceivedNotificationChangeCounterUpdatedV1 changeCounterUpdated)
    {
        if (_issueReceivedNotifications.TryGetValue(changeCounterUpdated.Id, out var notification))
        {
            notification.AsDynamic()?.When(changeCounterUpdated);
        }
    }

    /// <summary>
    /// Whens the specified issue received notification activated.
    /// </summary>
    /// <param name="issueReceivedNotificationActivated">The issue received notification activated.</param>
    private void When(IssueReceivedNotificationActivatedV1 issueReceivedNotificationActivated)
    {
        if (_issueReceivedNotifications.TryGetValue(issueReceivedNotificationActivated.Id, out var notification))
        {
            notification.AsDynamic()?.When(issueReceivedNotificationActivated);
        }
    }

    /// <summary>
    /// Creates the issue received notification.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <returns></returns>
    private Id<IssueReceivedNotification> CreateIssueReceivedNotification(Id<User> userId)
    {
        // An existing notification for the user is reused rather than duplicated, because both
        // dictionaries use Add, which throws on a repeated key.
        if (IssueReceivedNotificationsByUser.TryGetValue(userId, out var notification))
        {
            return notification.Id;
        }

        // The notification id is derived from the invitation id and the user id, so invitation
        // "inv1" and user "u7" give "inv1:u7:irn". One user therefore always maps to the same
        // notification id within one invitation.
        var id = new Id<IssueReceivedNotification>($"{Id}:{userId}:irn");
        notification = new IssueReceivedNotification(id, IssueId, Id, userId, InviterId);

        IssueReceivedNotificationsByUser.Add(userId, notification);
        _issueReceivedNotifications.Add(notification.Id, notification);

        return id;
    }

    /// <summary>
    /// Activates the issue received notification.
    /// </summary>
    /// <param name="id">The identifier.</param>
    private void ActivateIssueReceivedNotification(Id<IssueReceivedNotification> id)
    {
        // An unknown notification id is ignored silently.
        if (!_issueReceivedNotifications.TryGetValue(id, out var notification))
        {
            return;
        }

        // The activation time is the current application time in UTC.
        notification.Activate(ApplicationTime.UtcNow);
    }
}
