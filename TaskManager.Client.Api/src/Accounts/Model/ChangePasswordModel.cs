/*
 * Password change request: validation requires both passwords, while KnownLanguage is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Accounts.Model;

public class ChangePasswordModel
{
    [Required]
    public string OldPassword { get; set; }
    [Required]
    public string NewPassword { get; set; }
    public string KnownLanguage { get; set; }
}
