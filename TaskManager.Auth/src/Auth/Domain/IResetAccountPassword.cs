/*
 * Declares an asynchronous reset of an account's password, given a token.
 */
namespace TaskManager.Auth.Domain
{
    using Task = System.Threading.Tasks.Task;

    public interface IResetAccountPassword
    {
        Task Reset(Account account, string token, string password);
    }
}
