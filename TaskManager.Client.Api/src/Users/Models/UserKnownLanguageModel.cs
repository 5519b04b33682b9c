/*
 * Request body holding one language the current user knows.
 */
namespace TaskManager.Client.Api.Users.Models;

public class UserKnownLanguageModel
{
    public string Language { get; set; } = default!;
}
