/*
 * Exposes three read-only settings for the auth client: base address, client id and API version.
 */
namespace TaskManager.Infrastructure.Auth;

public interface IConfigureAuthClient
{
    Uri BaseAddress { get; }
    string ClientId { get; }
    string ApiVersion { get; }

}
