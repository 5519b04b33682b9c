/*
 * User-scoped message carrying the provider name and email for an account. Both values are set
 * once by the constructor and are protected afterwards.
 */
namespace TaskManager.Common.Messaging
{
    public class AccountConnectedWithTrustedExternalProviderMessage : UserScopedMessage
    {
        public string ProviderName { get; protected set; }
        public string Email { get; protected set; }

        public AccountConnectedWithTrustedExternalProviderMessage(
            string userId,
            string providerName,
            string email) : base(userId)
        {
            ProviderName = providerName;
            Email = email;
        }
    }
}
