/*
 * Username and password sign-in input; both credentials are required, while language and time zone
 * are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Accounts.Model;

public class LoginModel
{
    [Required]
    public string UserName { get; set; }
    [Required]
    public string Password { get; set; }

    public string KnownLanguage { get; set; }
    public string TimeZone { get; set; }
}
