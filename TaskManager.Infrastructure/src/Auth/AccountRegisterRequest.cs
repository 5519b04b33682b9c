/*
 * Plain data holder for an email, password, display name, marketing-agreement flag, known language
 * and client id, with no logic or validation.
 */
namespace TaskManager.Infrastructure.Auth
{
    public class AccountRegisterRequest
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public bool MarketingAgreement { get; set; }
        public string KnownLanguage { get; set; }
        public string ClientId { get; set; }
    }
}
