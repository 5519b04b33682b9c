/*
 * Immutable record pairing authentication data with a client id.
 */
namespace TaskManager.Infrastructure.Auth;

public record LoginResponse(AuthData AuthData, string ClientId);
