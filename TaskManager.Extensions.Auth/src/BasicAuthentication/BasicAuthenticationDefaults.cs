/*
 * Holds the scheme name that the handler compares with the scheme of the Authorization header.
 */
namespace TaskManager.Extensions.Auth.BasicAuthentication
{
    public class BasicAuthenticationDefaults
    {
        public const string AuthenticationScheme = "Basic";
    }
}
