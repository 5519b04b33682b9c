/*
 * Rewrites older assignee-invitation events into their current versions. Creation events are split
 * in two: IssueAssigneeInvitationCreatedV4 and, when one user is picked as acceptor, a separate
 * DesignatedAcceptorSetV1. The extra event needs an id of its own, so the IGenerateNextEventId
 * given to the override is passed only to the three creation overloads. The reverted event and
 * both notification versions each map to a single newer event. Types the switch does not list get
 * null.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.AssigneeInvitations.Events;
using TaskManager.Domain.Issues.AssigneeInvitations.Events.UserAddedToIssueAssigneeInvitation;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting
{
    public partial class IssueAssigneeInvitationUpcastingService : EventsUpcastingService<
        IssueAssigneeInvitation>
    {
        protected override IReadOnlyCollection<IEvent>? Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator) =>
            @event switch
            {
                IssueAssigneeInvitationCreatedV1 invitationCreated => Upcast(invitationCreated, eventIdGenerator),
                IssueAssigneeInvitationCreatedV2 invitationCreated => Upcast(invitationCreated, eventIdGenerator),
                IssueAssigneeInvitationCreatedV3 invitationCreated => Upcast(invitationCreated, eventIdGenerator),
                IssueAssigneeInvitationRevertedV1 invitationReverted => Upcast(invitationReverted),
                IssueReceivedNotificationCreatedV1 issueReceivedNotificationCreated =>
                Upcast(issueReceivedNotificationCreated),
                IssueReceivedNotificationCreatedV2 issueReceivedNotificationCreated =>
                Upcast(issueReceivedNotificationCreated),
                UserAddedToIssueAssigneeInvitationV1 userAdded => Upcast(userAdded),
                UserRemovedFromIssueAssigneeInvitationV1 userRemoved => Upcast(userRemoved),
                _ => null
            };

        /// <summary>
        /// V1 always has an AssigneeId, so both events are always returned, the creation event
        /// first; only the acceptor event is given an id from GetNextId, which is called with the
        /// source event.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(
            IssueAssigneeInvitationCreatedV1 invitationCreated, IGenerateNextEventId eventIdGenerator)
            =>
            [
                new IssueAssigneeInvitationCreatedV4(invitationCreated.AssigneeInvitationId, invitationCreated.IssueId,
                invitationCreated.RequesterId, invitationCreated),
                new DesignatedAcceptorSetV1(invitationCreated.AssigneeInvitationId, invitationCreated.IssueId,
                invitationCreated.AssigneeId, invitationCreated,
                    eventIdGenerator.GetNextId(invitationCreated))
            ];

        IReadOnlyCollection<IEvent> Upcast(
            IssueAssigneeInvitationCreatedV2 invitationCreated, IGenerateNextEventId eventIdGenerator)
        {
            // An acceptor is picked only when the invitation went to no workgroup; it is then the
            // first invited user. If InvitedWorkgroupId is set, assignee is null whatever users
            // are listed, and only the creation event is returned.
            Id<User>? assignee = invitationCreated.InvitedWorkgroupId == null
                ? invitationCreated.InvitedUsersIds.FirstOrDefault()
                : (Id<User>?)null;
            var upcasted = new List<IEvent>()
            {
                new IssueAssigneeInvitationCreatedV4(invitationCreated.AssigneeInvitationId, invitationCreated.IssueId,
                    invitationCreated.RequesterId, invitationCreated)
            };
            // GetNextId is called only when an acceptor was picked, so with a workgroup invitation
            // the generator is not called.
            if (assignee != null)
                upcasted.Add(new DesignatedAcceptorSetV1(invitationCreated.AssigneeInvitationId,
                    invitationCreated.IssueId, assignee.Value, invitationCreated,
                        eventIdGenerator.GetNextId(invitationCreated)
                ));
            return upcasted;
        }


        /// <summary>
        /// Same logic as the V2 overload, line for line, so a change to one should be checked
        /// against the other.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(
        IssueAssigneeInvitationCreatedV3 invitationCreated, IGenerateNextEventId eventIdGenerator)
        {
            Id<User>? assignee = invitationCreated.InvitedWorkgroupId == null
                ? invitationCreated.InvitedUsersIds.FirstOrDefault()
                : (Id<User>?)null;
            var upcasted = new List<IEvent>()
            {
                new IssueAssigneeInvitationCreatedV4(invitationCreated.AssigneeInvitationId, invitationCreated.IssueId,
                    invitationCreated.RequesterId, invitationCreated)
            };
            if (assignee != null)
                upcasted.Add(new DesignatedAcceptorSetV1(invitationCreated.AssigneeInvitationId,
                    invitationCreated.IssueId, assignee.Value, invitationCreated,
                        eventIdGenerator.GetNextId(invitationCreated)
                ));
            return upcasted;
        }

        /// <summary>
        /// Invitation, issue and requester ids are copied unchanged into V2.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(IssueAssigneeInvitationRevertedV1 invitationReverted)
            =>
            [
                new IssueAssigneeInvitationRevertedV2(invitationReverted.AssigneeInvitationId,
                invitationReverted.IssueId, invitationReverted.RequesterId, invitationReverted)
            ];

        /// <summary>
        /// V1 and V2 notifications both become V3 built from the same five ids: notification,
        /// issue, invitation, assignee and requester.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(IssueReceivedNotificationCreatedV1 issueReceivedNotificationCreated)
            =>
            [
                new IssueReceivedNotificationCreatedV3(issueReceivedNotificationCreated.Id,
                    issueReceivedNotificationCreated.IssueId, issueReceivedNotificationCreated.AssigneeInvitationId,
                    issueReceivedNotificationCreated.AssigneeId, issueReceivedNotificationCreated.RequesterId,
                    issueReceivedNotificationCreated)
            ];

        /// <summary>
        /// Identical to the V1 overload; it needs its own copy because V2 is a separate type with
        /// the same members.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(IssueReceivedNotificationCreatedV2 issueReceivedNotificationCreated)
            =>
            [
                new IssueReceivedNotificationCreatedV3(issueReceivedNotificationCreated.Id,
                    issueReceivedNotificationCreated.IssueId, issueReceivedNotificationCreated.AssigneeInvitationId,
                    issueReceivedNotificationCreated.AssigneeId, issueReceivedNotificationCreated.RequesterId,
                    issueReceivedNotificationCreated)
            ];
    }
}
