/*
 * Holds the UserId and Username columns returned by the API key lookup.
 */
namespace TaskManager.Infrastructure.Auth.ApiKeyAuthentication;
public class ApiKeyIdentity
{
    public string Username { get; set; }
    public string UserId { get; set; }
}
