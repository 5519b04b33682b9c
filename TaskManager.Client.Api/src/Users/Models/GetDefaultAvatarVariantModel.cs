/*
 * Query parameters naming the user whose default avatar variant is chosen.
 */
namespace TaskManager.Client.Api.Users.Models;

public class GetDefaultAvatarVariantModel
{
    public string UserId { get; set; } = default!;
    public bool IsVirtualUser { get; set; }
}
