/*
 * Request body for passwordless verification, carrying an email, access code, magic-link token,
 * language and time zone.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Accounts.Model
{
    public class VerifyPasswordlessModel
    {
        /// <summary>
        /// No Required attribute, so a null Email passes annotation validation.
        /// </summary>
        [EmailAddress]
        public string Email { get; set; }
        public string AccessCode { get; set; }
        public string MagicLinkToken { get; set; }
        public string KnownLanguage { get; set; }
        public string TimeZone { get; set; }
    }
}
