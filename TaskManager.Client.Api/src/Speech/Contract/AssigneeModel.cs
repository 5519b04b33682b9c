/*
 * Immutable record pairing a user identifier with the name shown for that user.
 */
namespace TaskManager.Client.Api.Speech.Contract;

public record AssigneeModel
{
    public string UserId { get; init; }
    public string DisplayName { get; init; }
}
