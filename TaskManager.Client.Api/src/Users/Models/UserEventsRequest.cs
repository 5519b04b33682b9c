/*
 * Request body with a list of user events, each having an optional type and an optional issue id.
 */
namespace TaskManager.Client.Api.Users.Models;

public class UserEventsRequest
{
    public IEnumerable<UserEvent> Events { get; set; } = default!;

    public class UserEvent
    {
        public string? Type { get; set; }
        public string? IssueId { get; set; }
    }
}
