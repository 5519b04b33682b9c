/*
 * Holds a provider name and provider-side id, which Account matches together to find links;
 * neither constructor sets AccountId, so it starts at zero.
 */
namespace TaskManager.Auth.Domain
{
    public class ExternalAccountId
    {
        public ExternalAccountId(string providerName, string externalId)
        {
            ProviderName = providerName;
            ExternalId = externalId;
        }

        protected ExternalAccountId()
        {
        }

        public string ProviderName { get; protected set; }
        public string ExternalId { get; protected set; }
        public long AccountId { get; protected set; }
    }
}
