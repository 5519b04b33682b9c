/*
 * Command to create a virtual user together with its collaborator entry; the caller supplies
 * OwnerId, Id and CollaboratorId, and a null AvatarVariant lets the handler choose one.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class CreateVirtualUser : Command
{
    public Id<Domain.Users.User> OwnerId { get; set; }
    public Id<Domain.Users.User> Id { get; set; }
    public string Alias { get; set; }
    public string Email { get; set; }
    public string DisplayName { get; set; }
    public Id<Collaborator> CollaboratorId { get; set; }
    public string AvatarVariant { get; set; }
}
