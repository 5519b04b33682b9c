/*
 * Reads the app data directory name from the application:app_data_directory_name setting and
 * throws AppDataDirectoryNotSet when it is missing or blank. Otherwise it exposes that name joined
 * onto the user's application data folder.
 */
using Microsoft.Extensions.Configuration;
using TaskManager.Local.Api.Infrastructure.Exceptions;

namespace TaskManager.Local.Api.Infrastructure
{
    internal class ApplicationConfiguration : IConfigureApplication
    {
        public ApplicationConfiguration(IConfiguration configuration)
        {
            var appDataDirectoryName = configuration.GetValue<string>("application:app_data_directory_name");

            if (string.IsNullOrWhiteSpace(appDataDirectoryName))
                throw new AppDataDirectoryNotSet();

            // SpecialFolderOption.Create makes the framework create the base folder if it is
            // absent; the named subdirectory is not created here.
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            ApplicationDataPath = Path.Combine(appData, appDataDirectoryName);
        }

        public string ApplicationDataPath { get; }
    }
}
