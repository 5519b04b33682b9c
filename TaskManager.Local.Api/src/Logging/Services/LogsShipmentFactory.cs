/*
 * Builds the logs package on disk for a user and wraps its path in a new LogsShipment, ready to be
 * queued.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Local.Api.Infrastructure;
using TaskManager.Local.Api.Logging.Data;
using TaskManager.LogsCollector;

namespace TaskManager.Local.Api.Logging.Services;

internal class LogsShipmentFactory : ICreateLogsShipment
{
    private readonly IBuildLogsPackage _logsPackageBuilder;
    private readonly IConfigureApplication _applicationConfiguration;
    private readonly IUserProfilesService _profiles;

    public LogsShipmentFactory(
        IBuildLogsPackage logsPackageBuilder,
        IConfigureApplication applicationConfiguration,
        IUserProfilesService profiles)
    {
        _logsPackageBuilder = logsPackageBuilder;
        _applicationConfiguration = applicationConfiguration;
        _profiles = profiles;
    }
    
    public LogsShipment Create(long id, string packageName, Id<User> userId)
    {
        // A user without a profile gets a null base path, which is passed to the package builder
        // unchanged.
        var profile = _profiles.GetByUserId(userId);
        
        ILogsPackage logsPackage = _logsPackageBuilder.Build(
            _applicationConfiguration.ApplicationDataPath,
            packageName,
            profile?.BasePath);

        // Only the built package's full path is kept. The shipment's PackageName is later derived
        // from that path, not from the packageName argument.
        return new LogsShipment(id, userId, logsPackage.FullName);
    }
}
