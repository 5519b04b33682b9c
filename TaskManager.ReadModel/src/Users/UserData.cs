/*
 * Plain property bag holding a user's profile fields, alias and verified flag, with no logic or
 * validation of its own.
 */
namespace TaskManager.ReadModel.Users;

public class UserData
{
    public string UserId { get; set; }

    public string DisplayName { get; set; }

    public string ShortName { get; set; }

    public string Email { get; set; }

    public string AvatarPath { get; set; }
    
    public string AvatarVariant { get; set; }
    
    public bool IsVerified { get; set; }

    public string Alias { get; set; }
}
