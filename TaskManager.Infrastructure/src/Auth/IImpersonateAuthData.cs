/*
 * Declares an asynchronous call that takes one AuthData and returns another AuthData.
 */
namespace TaskManager.Infrastructure.Auth;

public interface IImpersonateAuthData
{
    Task<AuthData> Impersonate(AuthData authData);
}
