/*
 * Works out the profiles base path as the application data path combined with the
 * "profiles:workspace" setting (default "local"), for example "<appdata>/local". It creates that
 * directory when missing; a creation failure is only logged, so BasePath is set either way.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace TaskManager.Local.Api.Infrastructure.Users;

public class UserProfilesConfiguration : IConfigureUserProfiles
{
    public UserProfilesConfiguration(
        ILoggerFactory loggerFactory,
        IConfiguration configuration,
        IConfigureApplication applicationConfiguration)
    {
        ILogger logger = loggerFactory.CreateLogger("UserProfilesConfiguration");
        
        var databasePath = applicationConfiguration.ApplicationDataPath;
        var workspace = configuration.GetValue("profiles:workspace", "local");
        databasePath = Path.Combine(databasePath, workspace);

        BasePath = databasePath;

        if (!Directory.Exists(BasePath))
        {
            logger.LogDebug($"Directory {BasePath} does not exist, trying to create");
            
            try
            {
                Directory.CreateDirectory(BasePath);
            }
            catch
            {
                logger.LogError($"Cannot create directory: {BasePath}");
            }
        }
    }

    public string BasePath { get; }
}
