/*
 * Exposes the per-user generator cache as a process-wide singleton keyed by user profile, taking
 * each new user's generator id from the profile itself.
 */
using IdGen;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.IdGeneration;

namespace TaskManager.Infrastructure.IdGeneration;

public class UserProfileIdentifiersGeneratorsRegistry : UserIdentifiersGeneratorsRegistry
{
    private UserProfileIdentifiersGeneratorsRegistry(ILoggerFactory loggerFactory) : base(loggerFactory)
    {
    }

    private static readonly object _syncRoot = new object();
    private static UserProfileIdentifiersGeneratorsRegistry _instance;

    /// <summary>
    /// The instance is created once under double-checked locking; the logger factory from the first
    /// call is kept, and later arguments are ignored.
    /// </summary>
    public static UserProfileIdentifiersGeneratorsRegistry GetInstance(ILoggerFactory loggerFactory)
    {
        if (_instance == null)
        {
            lock (_syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new UserProfileIdentifiersGeneratorsRegistry(loggerFactory);
                }
            }
        }

        return _instance;
    }

    public IGenerateIdentifier GetForUser(UserProfile userProfile)
    {
        // The factory ignores its argument and returns the profile's GeneratorId; it runs only
        // when no generator is cached for this user yet.
        return GetForUser(userProfile.UserId, id => userProfile.GeneratorId);
    }
}
