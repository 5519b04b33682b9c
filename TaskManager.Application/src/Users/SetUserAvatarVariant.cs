/*
 * Command naming a user and the avatar variant they should switch to.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class SetUserAvatarVariant : Command
{
    public Id<Domain.Users.User> UserId { get; set; }
    public string VariantName { get; set; }
}
