/*
 * Exception with no members; SynchronizedUserAccessTokenService catches it to queue profile
 * destruction.
 */
namespace TaskManager.Infrastructure.Auth;

public class UserNotExists : Exception
{
}
