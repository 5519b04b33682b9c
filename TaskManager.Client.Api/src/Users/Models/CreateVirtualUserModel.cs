/*
 * Request body for creating a virtual user; both ids are optional, but the controller accepts them
 * only as a pair.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;

namespace TaskManager.Client.Api.Users.Models;

public class CreateVirtualUserModel
{
    public Id<Domain.Users.User>? UserId { get; set; }
    public Id<Collaborator>? CollaboratorId { get; set; }
    public string? DisplayName { get; set; }
    public string? Email { get; set; }
    public string? AvatarVariant { get; set; }
}
