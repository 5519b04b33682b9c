/*
 * Request body holding a user's time zone identifier as text.
 */
namespace TaskManager.Client.Api.Users.Models;

public class UserTimeZoneModel
{
    public string TimeZone { get; set; } = default!;
}
