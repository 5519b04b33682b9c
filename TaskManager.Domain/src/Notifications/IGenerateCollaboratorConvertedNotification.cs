/*
 * Derives the id of a collaborator-converted notification from the collaborator's id, through the
 * shared identifier contract.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Notifications;

public interface IGenerateCollaboratorConvertedNotification : IGenerateEntityIdentifier
{
    public Id<CollaboratorConvertedNotification> GenerateForCollaborator(Id<Collaborator> collaborator);
}
