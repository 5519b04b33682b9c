using TaskManager.Domain.Issues.AssigneeInvitations.Events;
using TaskManager.Domain.Issues.AssigneeInvitations.Events.UserAddedToIssueAssigneeInvitation;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting
{
    public partial class IssueAssigneeInvitationUpcastingService
    {
        /// <summary>
        /// V1 of the added and removed user events stored no issue id, so V2 gets the default one;
        /// the invitation changes nothing on these events.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(UserAddedToIssueAssigneeInvitationV1 userAdded)
            =>
            [
                new UserAddedToIssueAssigneeInvitationV2(userAdded.AssigneeInvitationId, userAdded.CollaboratorUserId,
                    userAdded.AddedUserId, default, userAdded)
            ];

        IReadOnlyCollection<IEvent> Upcast(UserRemovedFromIssueAssigneeInvitationV1 userRemoved)
            =>
            [
                new UserRemovedFromIssueAssigneeInvitationV2(userRemoved.AssigneeInvitationId,
                    userRemoved.CollaboratorUserId, userRemoved.RemovedUserId, default, userRemoved)
            ];
    }
}
