/*
 * Keeps one flake-style identifier generator per user, created on first request and cached in a
 * static dictionary for the life of the process. Lookups are lock-free, while creation runs under
 * a single global lock with a second check. Creation and failures are logged, and a failed
 * creation caches nothing.
 */
using System.Collections.Concurrent;
using IdGen;
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;

public class UserIdentifiersGeneratorsRegistry
{
    private static readonly Action<ILogger, string, Exception> LogNotExistingGenerator=  
        LoggerMessage.Define<string>(LogLevel.Trace, new EventId(0, "NotExistingGenerator"), "No generator found for user: {userId}");

    private static readonly Action<ILogger,string, string, Exception> LogGeneratorCreated =  
        LoggerMessage.Define<string, string>(LogLevel.Debug, new EventId(0, "GeneratorCreated"),
            $"Created id generator for user: {{userId}}. Generator:{Environment.NewLine}{{generator}}");

    private static readonly Action<ILogger, string, Exception> LogGeneratorForUserInitialized =  
        LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, "GeneratorCreated"),
            $"Identifiers generator for user: {{userId}} has been initialized");
    
    private static readonly Action<ILogger, string, Exception> LogGeneratorCreationError =  
        LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "GeneratorCreationError"),
            $"Cannot create id generator for user: {{userId}}");

    /// <summary>
    /// The dictionary is static, so every registry instance, including derived ones, shares the
    /// same cache.
    /// </summary>
    private static readonly ConcurrentDictionary<Id<User>, IGenerateIdentifier>  UsersGenerators =  new();
    private static readonly object SyncRoot = new object();
    
    private readonly ILogger _logger;

    public UserIdentifiersGeneratorsRegistry(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger("Users.IdGen");
    }

    protected IGenerateIdentifier GetForUser(Id<User> userId, Func<Id<User>, int> generatorIdFactory)
    {
        // A cache hit never calls generatorIdFactory, so a later change to a user's generator id
        // has no effect once that user's generator is cached.
        if (UsersGenerators.TryGetValue(userId, out var idGenerator))
        {
            return idGenerator;
        }

        // All users share this one lock, so creation for different users runs one at a time, and
        // the recheck below stops a second thread from creating a generator the first has already
        // cached.
        lock (SyncRoot)
        {
            if (UsersGenerators.TryGetValue(userId, out idGenerator))
            {
                return idGenerator;
            }

            LogNotExistingGenerator(_logger, userId, null);
            try
            {
                idGenerator = CreateNewGenerator(userId, generatorIdFactory);

                LogGeneratorCreated(_logger, userId, idGenerator.ToString(), null);

                LogGeneratorForUserInitialized(_logger, userId, null);
            }
            catch (Exception e)
            {
                LogGeneratorCreationError(_logger, userId, e);
                // A bare throw keeps the original stack trace; nothing was added to the cache, so
                // the next call tries creation again.
                throw;
            }

            UsersGenerators.TryAdd(userId, idGenerator);
        }

        return idGenerator;
    }

    private IGenerateIdentifier CreateNewGenerator(Id<User> userId, Func<Id<User>, int> generatorIdFactory)
    {
        // The widths add up to 42 + 14 + 7 = 63 bits: 14 generator bits allow ids from 0 to 16383,
        // and 7 sequence bits give 128 ids per tick.
        var idStructure = new IdStructure(timestampBits: 42, generatorIdBits: 14, sequenceBits: 7);
        return new FlakeIdentifierGenerator(generatorIdFactory(userId), idStructure);
    }
}
