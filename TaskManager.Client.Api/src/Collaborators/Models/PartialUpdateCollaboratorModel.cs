/*
 * Carries one flag, IsRemoved, which stays false when it is omitted.
 */
namespace TaskManager.Client.Api.Collaborators.Models;

public class PartialUpdateCollaboratorModel
{
    public bool IsRemoved { get; set; } = false;
}
