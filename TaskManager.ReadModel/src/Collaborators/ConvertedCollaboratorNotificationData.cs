/*
 * Carries the fields of one undismissed converted-collaborator notification, with identifiers as
 * strings.
 */
namespace TaskManager.ReadModel.Collaborators;

public class ConvertedCollaboratorNotificationData
{
    public string OwnerUserId { get; set; }
    public string CollaboratorId { get; set; }
    public string DisplayName { get; set; }
    public bool IsRemoved { get; set; }
}
