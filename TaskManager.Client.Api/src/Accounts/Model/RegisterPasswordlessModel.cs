/*
 * Request body for passwordless registration; data annotations require Email, in email format, and
 * DisplayName, while marketing consent, language and time zone are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Accounts.Model
{
    public class RegisterPasswordlessModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }

        [Required]
        public string DisplayName { get; set; }

        public bool MarketingAgreement { get; set; }

        public string KnownLanguage { get; set; }

        public string TimeZone { get; set; }
    }
}
