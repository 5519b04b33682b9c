/*
 * Hands back the given auth data unchanged, wrapped in a completed task.
 */
namespace TaskManager.Infrastructure.Auth;

public class UserAuthDataImpersonationService : IImpersonateAuthData
{
    public Task<AuthData> Impersonate(AuthData authData) => Task.FromResult(authData);
}
