/*
 * User-scoped message carrying an account id, provider name, email, display name and language
 * string. All of them are supplied through the constructor.
 */
namespace TaskManager.Common.Messaging
{
    public class AccountCreatedWithTrustedExternalProviderMessage : UserScopedMessage
    {
        public long AccountId { get; protected set; }
        public string ProviderName { get; protected set; }
        public string Email { get; protected set; }
        /// <summary>
        /// Unlike the properties above, display name and language keep public setters, so they can
        /// change after construction.
        /// </summary>
        public string DisplayName { get; set; }
        public string KnownLanguage { get; set; }

        public AccountCreatedWithTrustedExternalProviderMessage(
            string userId,
            long accountId,
            string providerName,
            string email,
            string displayName,
            string knownLanguage) : base(userId)
        {
            AccountId = accountId;
            ProviderName = providerName;
            Email = email;
            DisplayName = displayName;
            KnownLanguage = knownLanguage;
        }
    }
}
