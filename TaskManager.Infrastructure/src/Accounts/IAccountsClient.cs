/*
 * Declares one asynchronous call that takes the old and new password and returns
 * ChangePasswordData.
 */
using TaskManager.Infrastructure.Auth;

namespace TaskManager.Infrastructure.Accounts;

public interface IAccountsClient
{
    Task<ChangePasswordData> ChangePassword(string oldPassword, string newPassword);
}
