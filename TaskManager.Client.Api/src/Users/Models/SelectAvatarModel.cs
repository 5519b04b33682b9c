/*
 * Request body holding the name of the avatar variant to select.
 */
namespace TaskManager.Client.Api.Users.Models;

public class SelectAvatarModel
{
    public string VariantName { get; set; } = default!;
}
