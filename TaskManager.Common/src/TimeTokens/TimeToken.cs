/*
 * Immutable record that pairs a token string with the time it is valid until.
 */
namespace TaskManager.Common.TimeTokens;

public record TimeToken(string Value, DateTime ValidTo);
