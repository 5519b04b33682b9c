/*
 * Gives the shared SendSupportedApiVersionHttpMessageHandler the API version configured for the
 * users-removal client, so the removal pipeline reuses that handler with its own version.
 */
using TaskManager.Extensions.ApiVersioning;
using TaskManager.Infrastructure.ApiVersioning;

namespace TaskManager.Infrastructure.UsersRemoval
{
    public class UsersRemovalApiSupportedApiVersionHttpMessageHandler : SendSupportedApiVersionHttpMessageHandler
    {
        public UsersRemovalApiSupportedApiVersionHttpMessageHandler(
            IConfigureUsersRemovalHttpClient configuration)
            : base(configuration.ApiVersion)
        {
        }
    }
}
