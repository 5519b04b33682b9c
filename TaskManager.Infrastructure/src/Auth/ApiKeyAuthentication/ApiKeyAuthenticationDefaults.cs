/*
 * Holds the default authentication scheme name for API-key authentication.
 */
namespace TaskManager.Infrastructure.Auth.ApiKeyAuthentication;

public class ApiKeyAuthenticationDefaults
{
    public const string AuthenticationScheme = "ApiKey";
}
