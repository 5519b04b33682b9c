/*
 * Immutable record pairing a source user's access token with a target account email.
 */
namespace TaskManager.Infrastructure.Auth;

public record ImpersonateParameters(string SourceUserAccessToken, string TargetAccountEmail);
