/*
 * Maps the JSON field password_changed onto a bool through Newtonsoft.
 */
using Newtonsoft.Json;

namespace TaskManager.Infrastructure.Accounts;

public class ChangePasswordResponseData
{
    [JsonProperty("password_changed")]
    public bool PasswordChanged { get; set; }
}
