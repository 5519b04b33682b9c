/*
 * Declares asynchronous ways to create an Account: with a password, without one, or from an
 * external provider login.
 */
namespace TaskManager.Auth.Domain
{
    using System.Threading.Tasks;
    
    public interface ICreateAccount
    {
        Task<Account> Create(string email, string password);
        Task<Account> CreatePasswordless(string email);
        Task<Account> CreateExternalProviderAccount(string providerName, string externalId, string email);
    }
}
