/*
 * Holds the scheme name constant for API-key authentication.
 */
namespace TaskManager.Infrastructure.Auth.ApiKeyAuthentication;

public abstract class ApiKeyAuthentication
{
    public const string Scheme = "ping:auth:api-key";
}
