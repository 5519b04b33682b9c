/*
 * Request body holding the email address of the person to invite.
 */
namespace TaskManager.Client.Api.Users.Models;

public class UserInvitationModel
{
    public string Email { get; set; } = default!;
}
