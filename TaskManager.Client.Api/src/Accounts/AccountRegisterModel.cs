/*
 * Carries the JSON body of a password registration: email, password and display name are required,
 * while the language and time zone may be omitted.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Accounts;

public class AccountRegisterModel
{
    [Required]
    public string Email { get; set; }

    [Required]
    public string Password { get; set; }

    [Required]
    public string DisplayName { get; set; }

    public bool MarketingAgreement { get; set; }

    public string KnownLanguage { get; set; }

    public string TimeZone { get; set; }
}
