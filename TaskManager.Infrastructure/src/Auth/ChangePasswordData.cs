/*
 * Result flag telling whether a password change took effect.
 */
namespace TaskManager.Infrastructure.Auth;

public class ChangePasswordData
{
    public bool PasswordChanged { get; set; }
}
