/*
 * Record that wraps an avatar variant name. ToString and the implicit string conversion both
 * return the name, and a null variant converts to null.
 */
namespace TaskManager.Domain.Users.Avatars;

public record AvatarVariant(string Name)
{
    public override string ToString() => Name;

    public static implicit operator string(AvatarVariant? avatarVariant) => avatarVariant?.Name;
    
}
