/*
 * Derives the id of a collaborator-converted notification from the collaborator id, so each
 * collaborator maps to exactly one such notification id.
 */
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Notifications;
using TaskManager.Common;

namespace TaskManager.Infrastructure.IdGeneration
{
    public class CollaboratorConvertedNotificationIdGenerator: IGenerateCollaboratorConvertedNotification
    {
        public Id<CollaboratorConvertedNotification> GenerateForCollaborator(Id<Collaborator> collaborator)
        {
            // Appends a fixed suffix to the raw collaborator value: collaborator "c1" yields
            // "c1:ccn". The same input always gives the same id.
            return new(collaborator.Value + ":ccn");
        }
    }
}
