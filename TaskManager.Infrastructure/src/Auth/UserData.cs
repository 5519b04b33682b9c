/*
 * Mutable holder for a user's id, names and password-set flag.
 */
namespace TaskManager.Infrastructure.Auth;

public class UserData
{
    public string UserId { get; set; }
    
    public string UserName { get; set; }

    public string DisplayName { get; set; }
    
    public bool HasPasswordSet { get; set; }
}
