/*
 * Immutable record telling whether a passwordless code was sent and whether the user exists.
 */
namespace TaskManager.Infrastructure.Auth;

public record InitiatePasswordlessResponse(bool CodeSent, bool UserExists);
