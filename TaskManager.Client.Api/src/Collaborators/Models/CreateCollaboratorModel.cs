using System.ComponentModel.DataAnnotations;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Collaborators.Models;

/// <summary>
/// Either links an existing placeholder collaborator or creates one for UserId.
/// </summary>
public class CreateCollaboratorModel
{
    /// <summary>
    /// Id of the user to become the Collaborator (if collaboratorId unspecified).
    /// </summary>
    [Required]
    public Id<User> UserId { get; set; }

    /// <summary>
    /// Temp to become real.
    /// </summary>
    public Id<Collaborator>? CollaboratorId { get; set; }

    public string DisplayName         { get; set; }
    public string OriginalDisplayName { get; set; }
    
    /// <summary>
    /// Main email of the user.
    /// </summary>
    public string Email { get; set; }
    
    public string AvatarPath    { get; set; }
    public string AvatarVariant { get; set; }
}
