/*
 * Declares a synchronous yes-or-no check of a password against an Account.
 */
namespace TaskManager.Auth.Domain
{
    public interface IValidatePassword
    {
        bool CheckIsValid(Account account, string password);
    }
}
