/*
 * Mutable request body for registering a user without a password, carrying consent, language and
 * client id.
 */
namespace TaskManager.Infrastructure.Auth;

public class PasswordlessRegisterRequest
{
    public string Email { get; set; }

    public string DisplayName { get; set; }

    public bool MarketingAgreement { get; set; }

    public string KnownLanguage { get; set; }
    
    public string ClientId { get; set; }
}
