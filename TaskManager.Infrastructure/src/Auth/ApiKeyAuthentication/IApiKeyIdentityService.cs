/*
 * Declares an asynchronous lookup from an API key string to an ApiKeyIdentity.
 */
namespace TaskManager.Infrastructure.Auth.ApiKeyAuthentication;

public interface IApiKeyIdentityService
{
    Task<ApiKeyIdentity> GetIdentityAsync(string apiKey);
}
