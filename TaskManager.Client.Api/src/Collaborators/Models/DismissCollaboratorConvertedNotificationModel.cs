/*
 * Carries the owner user id and the collaborator id that select a collaborator-converted
 * notification to dismiss.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Collaborators.Models;

public class DismissCollaboratorConvertedNotificationModel
{
    public Id<User>         OwnerUserId    { get; set; }
    public Id<Collaborator> CollaboratorId { get; set; }
}
