/*
 * Passwordless sign-in request; Email must be present and pass email-format validation.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Accounts.Model;

public class InitiatePasswordlessModel
{
    [Required]
    [EmailAddress]
    public string Email { get; set; }
}
