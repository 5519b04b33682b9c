/*
 * Holds a display name to check, with an optional user id alongside it.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Collaborators.Models;

public class DisplayNameValidationModel
{
    public string       DisplayName { get; set; }
    public Id<User>?    UserId      { get; set; }
}
