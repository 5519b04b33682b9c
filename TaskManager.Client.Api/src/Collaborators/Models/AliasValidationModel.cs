/*
 * Holds an alias to check, with an optional user id alongside it.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Collaborators.Models;

public class AliasValidationModel
{
    public string       Alias  { get; set; }
    public Id<User>?    UserId { get; set; }
}
